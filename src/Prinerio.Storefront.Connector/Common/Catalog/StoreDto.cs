/*
 * A staged store; CatalogTransformer names the catalog after its resolved StoreId.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class StoreDto : IStoreDto
    {
        public string StoreId { get; set; }
    }
}
