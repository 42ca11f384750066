namespace Prinerio.Storefront.Connector.Common.Staging
{
    // The [Type] of a row in [storefront].[StagingDocuments]: the kind of document that the exporter staged.
    public enum StagingType
    {
        /// <summary>
        /// These numbers are stored as the row's Type, so existing values must not change; add new
        /// kinds at the end.
        /// </summary>
        Store = 1,
        CategoryTree = 2,
        CategoryNode = 3,
        CategoryNodeDeletion = 4,
        Product = 5,
        ProductDeletion = 6,
        ProductKit = 7,
        ProductMedia = 8,
        VariationMedia = 9,
        CategoryMedia = 10,
        ProductKitMedia = 11,
        ProductMediaDeletion = 12,
        VariationMediaDeletion = 13,
        CategoryMediaDeletion = 14,
        PriceSet = 15,
        PriceDeletion = 16,
        RelatedProduct = 17
    }
}
