/*
 * One kit group: a group name and the record ids it offers.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IProductKitGroup
    {
        string GroupName { get; }

        IEnumerable<string> RecordIds { get; }
    }
}
