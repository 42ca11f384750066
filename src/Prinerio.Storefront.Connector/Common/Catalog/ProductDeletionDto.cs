/*
 * A staged deletion whose Code is resolved either as a product or as a variation code.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class ProductDeletionDto : IProductDeletionDto
    {
        public string Code { get; set; }
    }
}
