// Stand-in for EPiServer Commerce (EPiServer.Commerce.Catalog.ContentTypes.ProductContent): a product entry.
namespace EPiServer.Commerce.Catalog.ContentTypes
{
    public class ProductContent : EntryContentBase
    {
    }
}
