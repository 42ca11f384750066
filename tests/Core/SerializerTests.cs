/*
 * Checks that the serializer builds concrete objects behind the product interface from staged
 * JSON, down to nested variations, their properties and localized values.
 */
using System.Linq;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Core
{
    public class SerializerTests
    {
        [Fact]
        public void Staged_json_fills_dtos_behind_their_interfaces()
        {
            // The language key is "EN" but the assertions read "en", so 1.5 comes back only if the
            // language lookup ignores case; "sv" is absent and gives null.
            const string json = "{\"ProductId\":\"p1\",\"Variations\":[{\"RecordId\":\"v1\",\"Color\":\"Red\"," +
                "\"Properties\":[{\"KeyName\":\"Weight\",\"PropertyType\":\"Decimal\",\"Value\":{\"EN\":1.5}}]}]}";

            var product = (IProductDto)new NewtonsoftSerializer().Deserialize(json, typeof(IProductDto));

            var variation = product.Variations.Single();
            var property = variation.Properties.Single();
            Assert.Equal("Red", variation.Color);
            Assert.Equal(PropertyType.Decimal, property.PropertyType);
            Assert.Equal(1.5, property.Value.Get("en"));
            Assert.Null(property.Value.Get("sv"));
            // The JSON has no Properties at all; Assert.Empty fails on null, so the collection
            // must come back empty rather than null.
            Assert.Empty(product.Properties);
        }
    }
}
