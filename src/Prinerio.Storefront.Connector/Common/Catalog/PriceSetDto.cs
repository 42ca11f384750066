/*
 * Settable staged price set; CodeResolver reads its ProductCode and VariationCode, and Prices
 * starts as an empty list.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class PriceSetDto : IPriceSetDto
    {
        public string ProductCode { get; set; }

        public string VariationCode { get; set; }

        public bool IsPartial { get; set; }

        public IEnumerable<IPriceEntryDto> Prices { get; set; } = new List<IPriceEntryDto>();
    }
}
