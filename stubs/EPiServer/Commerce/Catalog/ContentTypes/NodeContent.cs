// Stand-in for EPiServer Commerce (EPiServer.Commerce.Catalog.ContentTypes.NodeContent): a catalog node (category).
using EPiServer.Commerce.SpecializedProperties;

namespace EPiServer.Commerce.Catalog.ContentTypes
{
    public class NodeContent : CatalogContentBase, IAssetContainer
    {
        public string Code { get; set; }

        public string DisplayName { get; set; }

        public ItemCollection<CommerceMedia> CommerceMediaCollection { get; } = new ItemCollection<CommerceMedia>();
    }
}
