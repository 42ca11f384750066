/*
 * A staged product deletion, given by the product's code.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IProductDeletionDto
    {
        string Code { get; }
    }
}
