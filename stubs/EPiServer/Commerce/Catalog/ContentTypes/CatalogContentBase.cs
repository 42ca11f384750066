// Stand-in for EPiServer Commerce (EPiServer.Commerce.Catalog.ContentTypes.CatalogContentBase): base of all catalog content.
using EPiServer.Core;

namespace EPiServer.Commerce.Catalog.ContentTypes
{
    public abstract class CatalogContentBase : ContentData, IContent
    {
    }
}
