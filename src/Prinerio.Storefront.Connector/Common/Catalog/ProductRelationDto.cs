/*
 * One relation of a staged record; it is skipped when its record id has no content.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class ProductRelationDto : IProductRelationDto
    {
        public string RelatedProductRecordId { get; set; }
    }
}
