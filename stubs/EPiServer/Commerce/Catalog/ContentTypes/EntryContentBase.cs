// Stand-in for EPiServer Commerce (EPiServer.Commerce.Catalog.ContentTypes.EntryContentBase): base of catalog entries.
using EPiServer.Commerce.SpecializedProperties;

namespace EPiServer.Commerce.Catalog.ContentTypes
{
    public abstract class EntryContentBase : CatalogContentBase, IAssetContainer
    {
        public string Code { get; set; }

        public string DisplayName { get; set; }

        public ItemCollection<CommerceMedia> CommerceMediaCollection { get; } = new ItemCollection<CommerceMedia>();
    }
}
