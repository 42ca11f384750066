/*
 * Specializes the shared media import transformer for variation entries. It supplies the two code
 * lookups the base class needs. One comes from the incoming media record, through the variation
 * code resolver and the record's parent record id. The other comes from existing variation content
 * and is read straight from its Code. The constructor forwards all other dependencies unchanged
 * and keeps only the resolver for itself.
 */
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Settings;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Web;
using Mediachase.Commerce.Catalog;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class VariationMediaTransformer<TEntryMediaDto, TVariation, TMedia> : MediaTransformer<TEntryMediaDto, TVariation, TMedia>
        where TEntryMediaDto : IEntryMediaDto
        where TVariation : VariationContent
        where TMedia : MediaData, IMediaItem
    {
        private readonly IVariationCodeResolver _variationCodeResolver;

        public VariationMediaTransformer(
            ReferenceConverter referenceConverter,
            IContentRepository contentRepository,
            IContentTypeRepository contentTypeRepository,
            LanguageSelectorFactory languageSelectorFactory,
            SiteDefinition siteDefinition,
            IEnumerable<IMediaDownloader> mediaDownloaders,
            IVariationCodeResolver variationCodeResolver,
            IMediaStorage mediaStorage,
            IMediaHierarchyService mediaHierarchyService,
            IPipelineSettings pipelineSettings,
            IContentIdentifierHasher contentIdentifierHasher) : base(
                referenceConverter,
                contentRepository,
                contentTypeRepository,
                languageSelectorFactory,
                siteDefinition,
                mediaDownloaders,
                mediaStorage,
                mediaHierarchyService,
                pipelineSettings,
                contentIdentifierHasher)
        {
            _variationCodeResolver = variationCodeResolver;
        }

        /// <summary>
        /// The code comes from the parent record id, meaning the variation that owns the media, and
        /// not from the media record itself.
        /// </summary>
        protected override string ResolveCode(TEntryMediaDto entryMediaDto)
        {
            return _variationCodeResolver.ResolveCode(entryMediaDto.ParentRecordId);
        }

        /// <summary>
        /// Existing variations need no resolving, because their stored Code is used as is; codes
        /// from the two overloads can only line up if the resolver produces codes in this same
        /// form.
        /// </summary>
        protected override string ResolveCode(TVariation entry)
        {
            return entry.Code;
        }
    }
}
