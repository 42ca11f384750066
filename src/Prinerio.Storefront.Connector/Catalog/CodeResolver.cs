using Prinerio.Storefront.Connector.Common.Catalog;

namespace Prinerio.Storefront.Connector.Catalog
{
    // Content codes are the source ids as staged (PriceDeletionTransformer looks content up by the unresolved codes);
    // the catalog's code is the store id.
    public class CodeResolver : ICatalogCodeResolver, ICategoryCodeResolver, IProductCodeResolver, IProductKitCodeResolver, IVariationCodeResolver
    {
        public string ResolveCode(string id)
        {
            return id;
        }

        public string ResolveProductCode<TPriceSetDto>(TPriceSetDto priceSet) where TPriceSetDto : IPriceSetDto
        {
            return ResolveCode(priceSet.ProductCode);
        }

        public string ResolveVariationCode<TPriceSetDto>(TPriceSetDto priceSet) where TPriceSetDto : IPriceSetDto
        {
            return ResolveCode(priceSet.VariationCode);
        }
    }
}
