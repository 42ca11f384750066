/*
 * A staged variation: record id, the four dimensions that VariationNameFormatter joins into a
 * name, and its properties.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IVariationDto
    {
        string RecordId { get; }

        string Color { get; }

        string Size { get; }

        string Style { get; }

        string Configuration { get; }

        IEnumerable<IPropertyDto> Properties { get; }
    }
}
