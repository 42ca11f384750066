// Stand-in for EPiServer Commerce (EPiServer.Commerce.Catalog.ContentTypes.BundleContent): a bundle entry.
namespace EPiServer.Commerce.Catalog.ContentTypes
{
    public class BundleContent : EntryContentBase
    {
    }
}
