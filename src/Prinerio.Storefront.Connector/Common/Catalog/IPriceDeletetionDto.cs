namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IPriceDeletetionDto
    {
        string ProductCode { get; }

        string VariationCode { get; }

        string PriceCode { get; }
    }
}
