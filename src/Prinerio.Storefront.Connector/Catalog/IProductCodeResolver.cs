/*
 * Turns staged product ids into codes, either directly or from a price set's ProductCode.
 */
using Prinerio.Storefront.Connector.Common.Catalog;

namespace Prinerio.Storefront.Connector.Catalog
{
    public interface IProductCodeResolver
    {
        string ResolveCode(string id);

        string ResolveProductCode<TPriceSetDto>(TPriceSetDto priceSet) where TPriceSetDto : IPriceSetDto;
    }
}
