/*
 * Finds the stored price that one staged price deletion refers to, or returns null so that nothing
 * is deleted for that row.
 */
using Prinerio.Storefront.Connector.Extensions;
using EPiServer.Core;
using System.Collections.Generic;
using System.Linq;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public partial class PriceDeletionTransformer<TPriceDeletionDto>
    {
        private TransformedItem<TPriceDeletionDto, PriceToDelete> TransformPrice(TPriceDeletionDto priceDeletion, IDictionary<string, ContentReference> contentLinks)
        {
            // The variation code is tried before the product code, and empty codes are skipped.
            // With variation "v1" and product "p1", v1's prices are searched whenever v1 has a
            // link, and p1's only when it does not.
            var link = new[] { _variationCodeResolver.ResolveCode(priceDeletion.VariationCode), _productCodeResolver.ResolveCode(priceDeletion.ProductCode) }
                .Where(code => !string.IsNullOrEmpty(code))
                .Select(code => contentLinks.GetValueOrDefault(code))
                .FirstOrDefault(x => x != null);
            if (link == null)
            {
                return null;
            }

            // Only the first price under that link that PriceIsEqual accepts is deleted.
            var price = _priceDetailService.List(link).FirstOrDefault(x => PriceIsEqual(priceDeletion, x));

            return price == null ? null : TransformedItem.Create(priceDeletion, new PriceToDelete { Price = price });
        }
    }
}
