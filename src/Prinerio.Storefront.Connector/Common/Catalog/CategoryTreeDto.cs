/*
 * Settable category tree; Categories starts as an empty list rather than null.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class CategoryTreeDto : ICategoryTreeDto
    {
        public IReadOnlyCollection<ICategoryNodeDto> Categories { get; set; } = new List<ICategoryNodeDto>();
    }
}
