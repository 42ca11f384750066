using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class MediaToDelete<TEntry> where TEntry : CatalogContentBase, IAssetContainer
    {
        public TEntry Parent { get; set; }
        public ContentReference AssetLink { get; set; }
    }
}
