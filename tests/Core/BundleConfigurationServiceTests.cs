/*
 * Checks that a product kit's groups serialize to one JSON object that maps each group name to its
 * record ids, with groups that share a name merged into one list.
 */
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Core
{
    public class BundleConfigurationServiceTests
    {
        [Fact]
        public void Json_maps_each_group_to_its_variations_merging_groups_of_one_name()
        {
            var kit = new ProductKitDto
            {
                ProductKitGroups = new[]
                {
                    new ProductKitGroup { GroupName = "Shirt", RecordIds = new[] { "v1", "v2" } },
                    new ProductKitGroup { GroupName = "Cap", RecordIds = new[] { "v3" } },
                    new ProductKitGroup { GroupName = "Shirt", RecordIds = new[] { "v2", "v4" } }
                }
            };

            var json = new BundleConfigurationService(kit, new NewtonsoftSerializer()).ToJson();

            // The two Shirt groups give v1, v2 and then v2, v4, which merge to v1, v2, v4 with v2
            // kept once. Shirt stays ahead of Cap because that is the order in which the names
            // first appear.
            Assert.Equal("{\"Shirt\":[\"v1\",\"v2\",\"v4\"],\"Cap\":[\"v3\"]}", json);
        }
    }
}
