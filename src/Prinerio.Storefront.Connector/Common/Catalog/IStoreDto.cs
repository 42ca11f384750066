/*
 * A staged store, known only by its StoreId string.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IStoreDto
    {
        string StoreId { get; }
    }
}
