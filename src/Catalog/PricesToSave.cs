/*
 * Groups the prices of one catalog entry by what must happen to them: added, updated or deleted.
 */
using Mediachase.Commerce.Catalog;
using Mediachase.Commerce.Pricing;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class PricesToSave
    {
        public CatalogKey CatalogKey { get; set; }
        public ICollection<IPriceDetailValue> PricesToAdd { get; set; }
        public ICollection<IPriceDetailValue> PricesToUpdate { get; set; }
        public ICollection<IPriceDetailValue> PricesToDelete { get; set; }
    }
}
