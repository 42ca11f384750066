/*
 * Settable staged product; every collection starts as an empty list, so a product without
 * categories, properties or variations needs no null checks, and Variations can be added to.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class ProductDto : IProductDto
    {
        public string ProductId { get; set; }

        public string ProductName { get; set; }

        public string CategoryId { get; set; }

        public IEnumerable<string> Categories { get; set; } = new List<string>();

        public IEnumerable<IPropertyDto> Properties { get; set; } = new List<IPropertyDto>();

        public ICollection<IVariationDto> Variations { get; set; } = new List<IVariationDto>();
    }
}
