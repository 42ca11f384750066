// Stand-in for EPiServer Commerce (EPiServer.Commerce.Catalog.Linking.ProductVariation): links a variation to its product.
namespace EPiServer.Commerce.Catalog.Linking
{
    public class ProductVariation : Relation
    {
    }
}
