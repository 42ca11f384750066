/*
 * Turns staged variation ids into codes, either directly or from a price set's VariationCode.
 */
using Prinerio.Storefront.Connector.Common.Catalog;

namespace Prinerio.Storefront.Connector.Catalog
{
    public interface IVariationCodeResolver
    {
        string ResolveCode(string id);

        string ResolveVariationCode<TPriceSetDto>(TPriceSetDto priceSet) where TPriceSetDto : IPriceSetDto;
    }
}
