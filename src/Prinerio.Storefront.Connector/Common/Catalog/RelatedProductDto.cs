/*
 * Settable set of relations for one product record id; ProductRelations starts as an empty list.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class RelatedProductDto : IRelatedProductDto
    {
        public string RecordId { get; set; }

        public IEnumerable<IProductRelationDto> ProductRelations { get; set; } = new List<IProductRelationDto>();
    }
}
