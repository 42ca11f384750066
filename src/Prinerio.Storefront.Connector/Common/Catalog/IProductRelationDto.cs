/*
 * One relation, naming the related product by its record id.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IProductRelationDto
    {
        string RelatedProductRecordId { get; }
    }
}
