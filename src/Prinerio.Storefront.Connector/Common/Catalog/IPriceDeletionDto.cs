/*
 * The codes that identify one staged price to delete.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IPriceDeletionDto
    {
        string ProductCode { get; }

        string VariationCode { get; }

        string PriceCode { get; }
    }
}
