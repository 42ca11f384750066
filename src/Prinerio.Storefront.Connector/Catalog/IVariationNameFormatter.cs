/*
 * Builds a variation's display name from the variation, its product and a language.
 */
using Prinerio.Storefront.Connector.Common.Catalog;

namespace Prinerio.Storefront.Connector.Catalog
{
    public interface IVariationNameFormatter
    {
        string FormatVariationName(IVariationDto variation, IProductDto product, string language);
    }
}
