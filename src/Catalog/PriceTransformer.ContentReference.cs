/*
 * Decides which content a staged price set belongs to by looking up its codes among the known
 * content links.
 */
using System.Collections.Generic;

using EPiServer.Core;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public partial class PriceTransformer<TPriceSetDto>
    {
        private bool TryResolveContentReference(TPriceSetDto price, IDictionary<string, ContentReference> contentLinks, out ContentReference contentReference, out string contentCode)
        {
            // The variation code comes before the product code. The first non-empty code found
            // sets both outputs, so an unknown variation falls back to its product's link.
            foreach (var code in new[] { _variationCodeResolver.ResolveVariationCode(price), _productCodeResolver.ResolveProductCode(price) })
            {
                if (!string.IsNullOrEmpty(code) && contentLinks.TryGetValue(code, out contentReference))
                {
                    contentCode = code;
                    return true;
                }
            }

            // Out parameters must be assigned on every path, so on failure both are null.
            contentReference = null;
            contentCode = null;
            return false;
        }
    }
}
