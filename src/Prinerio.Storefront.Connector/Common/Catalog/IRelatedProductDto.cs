/*
 * A product's staged relations, listed under the product's record id.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IRelatedProductDto
    {
        string RecordId { get; }

        IEnumerable<IProductRelationDto> ProductRelations { get; }
    }
}
