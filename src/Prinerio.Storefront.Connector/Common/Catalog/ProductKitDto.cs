/*
 * Settable staged product kit; ProductKitGroups feeds BundleConfigurationService, which merges
 * groups of the same name into one JSON map, and all collections start as empty lists.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class ProductKitDto : IProductKitDto
    {
        public string ProductKitId { get; set; }

        public string ProductKitName { get; set; }

        public string CategoryId { get; set; }

        public IEnumerable<string> Categories { get; set; } = new List<string>();

        public IEnumerable<IPropertyDto> Properties { get; set; } = new List<IPropertyDto>();

        public IReadOnlyCollection<IProductKitGroup> ProductKitGroups { get; set; } = new List<IProductKitGroup>();
    }
}
