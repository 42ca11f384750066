/*
 * Adapts the shared media writer to category nodes; the only category-specific rule is that a node
 * serves as its own category reference, and all dependencies go unchanged to the base.
 */
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.Framework.Blobs;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class CategoryMediaWriter<TEntryMediaDto, TCategory, TMedia> :
        MediaWriter<TEntryMediaDto, TCategory, TMedia>
        where TEntryMediaDto : IEntryMediaDto
        where TCategory : NodeContent
        where TMedia : MediaData
    {
        public CategoryMediaWriter(IBlobFactory blobFactory, IContentRepository contentRepository,
            IMediaStorage mediaStorage, LanguageSelectorFactory languageSelectorFactory,
            IMediaHierarchyService mediaHierarchyService, Logging.IStorefrontLoggerFactory loggerFactory, ILogMessageBuilder logMessageBuilder)
            : base(blobFactory, contentRepository, mediaStorage, languageSelectorFactory, mediaHierarchyService, loggerFactory, logMessageBuilder)
        {
        }

        /// <summary>
        /// Matches CategoryMediaTransformer, which also returns the node's own ContentLink here.
        /// </summary>
        protected override ContentReference GetCategoryReference(TCategory entry)
        {
            return entry.ContentLink;
        }
    }
}
