// Stand-in for EPiServer Commerce (EPiServer.Commerce.Catalog.ContentTypes.VariationContent): a variation entry.
namespace EPiServer.Commerce.Catalog.ContentTypes
{
    public class VariationContent : EntryContentBase
    {
    }
}
