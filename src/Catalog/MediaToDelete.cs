/*
 * Records a media asset to remove from a catalog entry, together with that entry.
 */
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class MediaToDelete<TEntry> where TEntry : CatalogContentBase, IAssetContainer
    {
        public MediaToDelete(IContent media, TEntry parent)
        {
            // Only the media's link is kept, not the media object.
            AssetLink = media.ContentLink;
            Parent = parent;
        }

        public TEntry Parent { get; set; }
        public ContentReference AssetLink { get; set; }
    }
}
