/*
 * Declares a lookup of the content references of a product's variations.
 */
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public interface IProductVariationFinder
    {
        IEnumerable<ContentReference> GetVariations(ProductContent product);
    }
}
