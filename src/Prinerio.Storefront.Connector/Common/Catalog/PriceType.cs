namespace Prinerio.Storefront.Connector.Common.Catalog
{
    // Named as Mediachase's CustomerPricing.PriceType, which PriceTransformer parses by name.
    public enum PriceType
    {
        AllCustomers,
        UserName,
        PriceGroup
    }
}
