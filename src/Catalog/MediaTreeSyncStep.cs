/*
 * Runs as one import step that synchronizes the media tree through the hierarchy service, using a
 * language selector built from the import context's language. Execute does not read the profiling
 * item or StepName.
 */
using System;
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer.Core;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class MediaTreeSyncStep : IImportStep
    {
        private readonly IMediaHierarchyService _mediaHierarchyService;
        private readonly LanguageSelectorFactory _languageSelectorFactory;

        public MediaTreeSyncStep(IMediaHierarchyService mediaHierarchyService,
            LanguageSelectorFactory languageSelectorFactory)
        {
            if (mediaHierarchyService == null)
            {
                throw new ArgumentNullException(nameof(mediaHierarchyService));
            }

            if (languageSelectorFactory == null)
            {
                throw new ArgumentNullException(nameof(languageSelectorFactory));
            }

            this._mediaHierarchyService = mediaHierarchyService;
            this._languageSelectorFactory = languageSelectorFactory;
        }

        /// <summary>
        /// Settable by the pipeline that configures steps; nothing in this class reads it.
        /// </summary>
        public string StepName { get; set; }

        public void Execute(ImportContext context,
            IRuntimeProfilingItem profilingItem)
        {
            // A new language selector is built on each run, so the language of each import context
            // is respected.
            this._mediaHierarchyService.SynchronizeMediaTree(this._languageSelectorFactory.Create(context.Language));
        }
    }
}
