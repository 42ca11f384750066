// Stand-in for EPiServer Commerce (EPiServer.Commerce.Catalog.ContentTypes.IAssetContainer): catalog content with linked media.
using EPiServer.Commerce.SpecializedProperties;

namespace EPiServer.Commerce.Catalog.ContentTypes
{
    public interface IAssetContainer
    {
        ItemCollection<CommerceMedia> CommerceMediaCollection { get; }
    }
}
