/*
 * A staged category node: record id, name, parent category reference and its localized properties.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface ICategoryNodeDto
    {
        string RecordId { get; }

        string Name { get; }

        string ParentCategory { get; }

        IEnumerable<IPropertyDto> Properties { get; }
    }
}
