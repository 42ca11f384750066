/*
 * A staged product: id, name, a CategoryId plus a list of Categories, properties, and a mutable
 * collection of variations.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IProductDto
    {
        string ProductId { get; }

        string ProductName { get; }

        string CategoryId { get; }

        IEnumerable<string> Categories { get; }

        IEnumerable<IPropertyDto> Properties { get; }

        ICollection<IVariationDto> Variations { get; }
    }
}
