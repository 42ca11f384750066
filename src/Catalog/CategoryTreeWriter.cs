/*
 * Publishes the categories of each transformed tree in the given order. Before anything is
 * written, Initialize finds the store's catalog under the root. Per item, a dictionary maps each
 * saved RecordId to its new content link. Each category is parented to the link of an
 * already-saved category, or to the catalog when its parent was not saved in this item. Existing
 * content whose parent changed is moved in the repository first. The input therefore has to list
 * parents before children, as the tree transformer's pre-order list does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Epi.Extensions;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Settings;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;
using log4net;
using Mediachase.Commerce.Catalog;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class CategoryTreeWriter<TCategoryTreeDto, TCategory> :
        IWriter<TCategoryTreeDto, IReadOnlyCollection<CategoryToSave<TCategory>>>
        where TCategoryTreeDto : ICategoryTreeDto
        where TCategory : NodeContent
    {
        private readonly ReferenceConverter _referenceConverter;
        private readonly IContentRepository _contentRepository;
        private readonly ILanguageInformation _languageInformation;
        private readonly LanguageSelectorFactory _languageSelectorFactory;
        private readonly IChannelConfiguration _channelConfiguration;
        private readonly ICatalogCodeResolver _catalogCodeResolver;
        private readonly ILogMessageBuilder _logMessageBuilder;
        private readonly ILog _log;

        /// <summary>
        /// Set by Initialize at the start of each Write enumeration. SetParent falls back to its
        /// ContentLink.
        /// </summary>
        private CatalogContent _catalog;

        public CategoryTreeWriter(
            ReferenceConverter referenceConverter,
            IContentRepository contentRepository,
            ILanguageInformation languageInformation,
            LanguageSelectorFactory languageSelectorFactory,
            IChannelConfiguration channelConfiguration,
            ICatalogCodeResolver catalogCodeResolver,
            IStorefrontLoggerFactory loggerFactory,
            ILogMessageBuilder logMessageBuilder)
        {
            _referenceConverter = referenceConverter ?? throw new ArgumentNullException(nameof(referenceConverter));
            _contentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
            _languageInformation = languageInformation ?? throw new ArgumentNullException(nameof(languageInformation));
            _languageSelectorFactory = languageSelectorFactory ?? throw new ArgumentNullException(nameof(languageSelectorFactory));
            _channelConfiguration = channelConfiguration ?? throw new ArgumentNullException(nameof(channelConfiguration));
            _catalogCodeResolver = catalogCodeResolver ?? throw new ArgumentNullException(nameof(catalogCodeResolver));
            _logMessageBuilder = logMessageBuilder ?? throw new ArgumentNullException(nameof(logMessageBuilder));

            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            _log = loggerFactory.ProgressLog;
        }

        public IEnumerable<TransformedItem<TCategoryTreeDto, IReadOnlyCollection<CategoryToSave<TCategory>>>> Write(
            ImportContext context,
            IEnumerable<TransformedItem<TCategoryTreeDto, IReadOnlyCollection<CategoryToSave<TCategory>>>>
                transformedItems,
            IRuntimeProfilingItem profilingItem)
        {
            if (transformedItems == null)
            {
                throw new ArgumentNullException(nameof(transformedItems));
            }

            // Runs before any item is read. If the catalog is missing it throws, and nothing is
            // written.
            profilingItem.Monitor(Initialize);

            foreach (TransformedItem<TCategoryTreeDto, IReadOnlyCollection<CategoryToSave<TCategory>>> transformedItem in transformedItems)
            {
                IReadOnlyCollection<CategoryToSave<TCategory>> nodes = transformedItem.Target;
                // Created fresh per item, so parents are only resolved within the same tree set.
                var categoryLinks = new Dictionary<string, ContentReference>();

                // The parent must be set before saving, and the saved link must be recorded before
                // any child is processed. A duplicate RecordId makes Add throw after that node has
                // already been published.
                void WriteCategory(CategoryToSave<TCategory> categoryToSave)
                {
                    TCategory node = categoryToSave.Node;
                    SetParent(categoryLinks, categoryToSave, node);
                    ContentReference categoryLink = SaveCategory(node);
                    _log.Info(_logMessageBuilder.Save(node));
                    categoryLinks.Add(categoryToSave.RecordId, categoryLink);
                    _log.Info(_logMessageBuilder.Done(node));
                }

                foreach (CategoryToSave<TCategory> categoryToSave in nodes)
                {
                    profilingItem.MonitorStep(() => WriteCategory(categoryToSave));
                }

                yield return transformedItem;
            }
        }

        private void SetParent(IDictionary<string, ContentReference> categoryLinks, CategoryToSave<TCategory> item, TCategory node)
        {
            // A parent that was not saved earlier in this item sends the node to the catalog root.
            // This covers top-level categories and categories whose parent comes later or is
            // absent.
            ContentReference parentReference = categoryLinks.GetValueOrDefault(item.ParentCategory)
                                               ?? _catalog.ContentLink;

            // Do not call Move if item does not have a new parent
            if (parentReference.CompareToIgnoreWorkID(node.ParentLink))
            {
                return;
            }

            // Only content with a non-empty link already exists in the repository and can be
            // moved. New nodes just get ParentLink, which the following Save uses.
            if (IsExisting(node))
            {
                _contentRepository.Move(node.ContentLink, parentReference, AccessLevel.NoAccess, AccessLevel.NoAccess);
            }

            // Set for existing nodes too, so the published version carries the new parent.
            node.ParentLink = parentReference;
        }

        /// <summary>
        /// An empty ContentLink means the node has never been saved.
        /// </summary>
        private static bool IsExisting(TCategory node)
        {
            return !node.ContentLink.IsEmpty();
        }
        
        /// <summary>
        /// The catalog is resolved in the default language, not the import context's language. Name
        /// is compared with ordinal, case-sensitive Equals, and the first match wins. No match
        /// throws an Exception naming the StoreId.
        /// </summary>
        private void Initialize()
        {
            ContentReference rootLink = _referenceConverter.GetRootLink();
            LanguageSelector languageSelector = _languageSelectorFactory.Create(_languageInformation.DefaultLanguage);

            _catalog = _contentRepository.GetChildren<CatalogContent>(rootLink, languageSelector.Language)
                .FirstOrDefault(x => x.Name.Equals(_catalogCodeResolver.ResolveCode(_channelConfiguration.StoreId)))
                ?? throw new Exception($"Category tree writer failed, missing catalog {_channelConfiguration.StoreId}.");
        }

        /// <summary>
        /// Virtual so saving can be overridden. The base call publishes immediately with
        /// AccessLevel.NoAccess, so no access rights are required.
        /// </summary>
        protected virtual ContentReference SaveCategory(TCategory category)
        {
            return _contentRepository.Save(category, SaveAction.Publish, AccessLevel.NoAccess);
        }
    }
}
