/*
 * Adapts the shared media transformer to category nodes by supplying how a node is referenced and
 * how codes are derived on both sides; every other dependency passes straight to the base. A
 * category acts as its own category reference. Codes come from the node's Code and from the DTO's
 * parent record id.
 */
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Settings;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Blobs;
using EPiServer.Web;
using Mediachase.Commerce.Catalog;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class CategoryMediaTransformer<TEntryMediaDto, TCategory, TMedia> :
        MediaTransformer<TEntryMediaDto, TCategory, TMedia>
        where TEntryMediaDto : IEntryMediaDto
        where TCategory : NodeContent
        where TMedia : MediaData, IMediaItem
    {
        private readonly ICategoryCodeResolver _categoryCodeResolver;

        public CategoryMediaTransformer(
            ReferenceConverter referenceConverter,
            IContentRepository contentRepository,
            IContentTypeRepository contentTypeRepository,
            LanguageSelectorFactory languageSelectorFactory,
            SiteDefinition siteDefinition,
            IEnumerable<IMediaDownloader> mediaDownloaders,
            IMediaStorage mediaStorage,
            IMediaHierarchyService mediaHierarchyService,
            ICategoryCodeResolver categoryCodeResolver,
            IPipelineSettings pipelineSettings,
            IContentIdentifierHasher contentIdentifierHasher)
            : base(referenceConverter, contentRepository, contentTypeRepository, languageSelectorFactory,
                siteDefinition, mediaDownloaders, mediaStorage, mediaHierarchyService, pipelineSettings, contentIdentifierHasher)
        {
            _categoryCodeResolver = categoryCodeResolver;
        }

        protected override ContentReference GetCategoryReference(TCategory entry)
        {
            return entry.ContentLink;
        }

        /// <summary>
        /// Maps the DTO's ParentRecordId through the category code resolver, the same resolver
        /// CategoryBaseTransformer uses to set Code on new nodes. A media DTO's parent therefore
        /// yields the same string that ResolveCode(TCategory) returns for that node.
        /// </summary>
        protected override string ResolveCode(TEntryMediaDto entryMediaDto)
        {
            return _categoryCodeResolver.ResolveCode(entryMediaDto.ParentRecordId);
        }

        protected override string ResolveCode(TCategory entry)
        {
            return entry.Code;
        }
    }
}
