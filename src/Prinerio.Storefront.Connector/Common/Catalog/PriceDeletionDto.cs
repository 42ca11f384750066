/*
 * A settable IPriceDeletionDto. PriceDeletionTransformer resolves VariationCode before
 * ProductCode.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class PriceDeletionDto : IPriceDeletionDto
    {
        public string ProductCode { get; set; }

        public string VariationCode { get; set; }

        public string PriceCode { get; set; }
    }
}
