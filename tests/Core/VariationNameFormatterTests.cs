/*
 * Checks how a variation's display name is built: the product name followed by the variation's
 * non-empty dimensions, or the record id when no name can be built.
 */
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Core
{
    public class VariationNameFormatterTests
    {
        [Fact]
        public void Name_is_product_name_and_dimensions_or_else_the_record_id()
        {
            var formatter = new VariationNameFormatter();
            var product = new ProductDto { ProductName = "T-shirt" };
            var variation = new VariationDto { RecordId = "v1", Color = "Red", Size = " XL ", Style = "", Configuration = null };

            // " XL " is trimmed, and the empty Style and null Configuration add nothing, so the
            // words are joined by single spaces.
            Assert.Equal("T-shirt Red XL", formatter.FormatVariationName(variation, product, "en"));
            Assert.Equal("v1", formatter.FormatVariationName(new VariationDto { RecordId = "v1" }, new ProductDto(), "en"));
        }
    }
}
