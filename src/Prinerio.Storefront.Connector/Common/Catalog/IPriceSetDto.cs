/*
 * A staged price set for one product and variation code, with a partial flag and its price
 * entries.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IPriceSetDto
    {
        string ProductCode { get; }

        string VariationCode { get; }

        bool IsPartial { get; }

        IEnumerable<IPriceEntryDto> Prices { get; }
    }
}
