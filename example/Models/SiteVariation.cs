using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Example.Models
{
    // The site's variation: the four dimensions (set by VariationDimensionPatcher) and mapped properties.
    public class SiteVariation : VariationContent
    {
        public string Color { get; set; }

        public string Size { get; set; }

        public string Style { get; set; }

        public string Configuration { get; set; }

        public decimal Weight { get; set; }

        public int MinQuantity { get; set; }
    }
}
