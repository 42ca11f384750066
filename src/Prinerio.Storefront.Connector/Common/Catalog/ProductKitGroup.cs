/*
 * Settable kit group; RecordIds starts empty, so a group offers no variations until it is set.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class ProductKitGroup : IProductKitGroup
    {
        public string GroupName { get; set; }

        public IEnumerable<string> RecordIds { get; set; } = new List<string>();
    }
}
