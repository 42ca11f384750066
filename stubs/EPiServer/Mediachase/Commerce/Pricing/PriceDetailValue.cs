// Stand-in for EPiServer Commerce (Mediachase.Commerce.Pricing.PriceDetailValue): one price of an entry.
using System;
using Mediachase.Commerce.Catalog;

namespace Mediachase.Commerce.Pricing
{
    public class PriceDetailValue : IPriceDetailValue
    {
        public long PriceValueId { get; set; }

        public CatalogKey CatalogKey { get; set; }

        public MarketId MarketId { get; set; }

        public CustomerPricing CustomerPricing { get; set; }

        public DateTime ValidFrom { get; set; }

        public DateTime? ValidUntil { get; set; }

        public decimal MinQuantity { get; set; }

        public Money UnitPrice { get; set; }
    }
}
