/*
 * Settable staged price entry; when not assigned, ValidFrom is DateTime.MinValue, ValidUntil is
 * null and the numbers are zero.
 */
using System;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class PriceEntryDto : IPriceEntryDto
    {
        public PriceType PriceType { get; set; }

        public string PriceCode { get; set; }

        public decimal Price { get; set; }

        public string Currency { get; set; }

        public decimal MinQuantity { get; set; }

        public DateTime ValidFrom { get; set; }

        public DateTime? ValidUntil { get; set; }
    }
}
