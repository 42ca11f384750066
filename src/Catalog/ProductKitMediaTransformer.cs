/*
 * Adapts the shared media transformer to product kits by supplying how codes are found, and leaves
 * the rest of the media work to the base class. On the record side, the code comes from the
 * product-kit code resolver applied to the record's parent id. On the entry side, the code is the
 * bundle's own catalog code.
 */
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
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
    public class ProductKitMediaTransformer<TEntryMediaDto, TProductKit, TMedia> : MediaTransformer<TEntryMediaDto, TProductKit, TMedia>
    where TEntryMediaDto : IEntryMediaDto
    where TProductKit : BundleContent
    where TMedia : MediaData, IMediaItem
    {
        private readonly IProductKitCodeResolver _productKitCodeResolver;

        /// <summary>
        /// Arguments reach the base in the base's own order, which puts siteDefinition before
        /// mediaDownloaders, unlike this constructor's parameter list.
        /// </summary>
        public ProductKitMediaTransformer(ReferenceConverter referenceConverter, IContentRepository contentRepository, IContentTypeRepository contentTypeRepository, LanguageSelectorFactory languageSelectorFactory, IEnumerable<IMediaDownloader> mediaDownloaders, SiteDefinition siteDefinition, IProductKitCodeResolver productKitCodeResolver, IMediaStorage mediaStorage, IMediaHierarchyService mediaHierarchyService, IPipelineSettings pipelineSettings, IContentIdentifierHasher contentIdentifierHasher)
        : base(referenceConverter, contentRepository, contentTypeRepository, languageSelectorFactory, siteDefinition, mediaDownloaders, mediaStorage, mediaHierarchyService, pipelineSettings, contentIdentifierHasher)
        {
            _productKitCodeResolver = productKitCodeResolver;
        }

        protected override string ResolveCode(TEntryMediaDto entryMediaDto)
        {
            // What gets resolved is the record's ParentRecordId, not a code of the record's own.
            return _productKitCodeResolver.ResolveCode(entryMediaDto.ParentRecordId);
        }

        protected override string ResolveCode(TProductKit entry)
        {
            return entry.Code;
        }
    }
}
