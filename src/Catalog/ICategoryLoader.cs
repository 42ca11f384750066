/*
 * Declares a loader that returns every catalog node of type T for a language selection, sorted
 * ascending unless the caller passes another order.
 */
using Prinerio.Storefront.Connector.Catalog;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public interface ICategoryLoader<out T> where T : NodeContent
    {
        IEnumerable<T> LoadAll(ILanguageSelector languageSelector, SortOrder order = SortOrder.Ascending);
    }
}
