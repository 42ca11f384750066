/*
 * A staged product kit: id, name, categories and properties, plus its groups, which
 * BundleConfigurationService merges by name into the variation map JSON.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IProductKitDto
    {
        string ProductKitId { get; }

        string ProductKitName { get; }

        string CategoryId { get; }

        IEnumerable<string> Categories { get; }

        IEnumerable<IPropertyDto> Properties { get; }

        IReadOnlyCollection<IProductKitGroup> ProductKitGroups { get; }
    }
}
