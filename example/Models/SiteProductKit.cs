using EPiServer.Commerce.Catalog.ContentTypes;
using Prinerio.Storefront.Connector.Catalog;

namespace Prinerio.Storefront.Example.Models
{
    // The site's product kit: a bundle keeping its groups' variation matrix as JSON.
    public class SiteProductKit : BundleContent, IBundleConfiguration
    {
        public string ProductKitToVariationMapJson { get; set; }

        public string Description { get; set; }
    }
}
