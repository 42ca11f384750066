using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;

namespace Prinerio.Storefront.Connector.Catalog
{
    // "<product name> <color> <size> <style> <configuration>", leaving out empty parts; the variation's record id
    // when all are empty. The staged names and dimensions are not localized, so the language does not change it.
    public class VariationNameFormatter : IVariationNameFormatter
    {
        public string FormatVariationName(IVariationDto variation, IProductDto product, string language)
        {
            var parts = new[] { product.ProductName, variation.Color, variation.Size, variation.Style, variation.Configuration }
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(x => x.Trim())
                .ToArray();

            return parts.Length > 0 ? string.Join(" ", parts) : variation.RecordId;
        }
    }
}
