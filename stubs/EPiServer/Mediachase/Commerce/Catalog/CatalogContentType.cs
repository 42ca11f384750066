// Stand-in for EPiServer Commerce (Mediachase.Commerce.Catalog.CatalogContentType): kinds of catalog content.
namespace Mediachase.Commerce.Catalog
{
    public enum CatalogContentType
    {
        Catalog = 1,
        CatalogNode = 2,
        CatalogEntry = 3
    }
}
