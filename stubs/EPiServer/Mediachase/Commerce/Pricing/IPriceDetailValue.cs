// Stand-in for EPiServer Commerce (Mediachase.Commerce.Pricing.IPriceDetailValue): one stored price of an entry.
using System;
using Mediachase.Commerce.Catalog;

namespace Mediachase.Commerce.Pricing
{
    public interface IPriceDetailValue
    {
        long PriceValueId { get; set; }

        CatalogKey CatalogKey { get; set; }

        MarketId MarketId { get; set; }

        CustomerPricing CustomerPricing { get; set; }

        DateTime ValidFrom { get; set; }

        DateTime? ValidUntil { get; set; }

        decimal MinQuantity { get; set; }

        Money UnitPrice { get; set; }
    }
}
