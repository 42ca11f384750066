/*
 * Declares a lookup of one catalog node of type T by language and code.
 */
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public interface IExistingCategoryLookup<out T> where T : NodeContent
    {
        T GetExistingOrNull(string language, string code);
    }
}
