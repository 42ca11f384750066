/*
 * Holds the single price detail value whose id the deletion writer removes.
 */
using Mediachase.Commerce.Pricing;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class PriceToDelete
    {
        public IPriceDetailValue Price { get; set; }
    }
}
