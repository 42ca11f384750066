/*
 * Settable staged category node; Properties starts as an empty list, so an unset value is not
 * null.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class CategoryNodeDto : ICategoryNodeDto
    {
        public string RecordId { get; set; }

        public string Name { get; set; }

        public string ParentCategory { get; set; }

        public IEnumerable<IPropertyDto> Properties { get; set; } = new List<IPropertyDto>();
    }
}
