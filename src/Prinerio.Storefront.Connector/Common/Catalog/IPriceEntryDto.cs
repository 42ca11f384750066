/*
 * One staged price: type, code, amount and currency, minimum quantity, and validity from a start
 * date up to an optional end date.
 */
using System;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IPriceEntryDto
    {
        PriceType PriceType { get; }

        string PriceCode { get; }

        decimal Price { get; }

        string Currency { get; }

        decimal MinQuantity { get; }

        DateTime ValidFrom { get; }

        DateTime? ValidUntil { get; }
    }
}
