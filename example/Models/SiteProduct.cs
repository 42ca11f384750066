using System;
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Example.Models
{
    // The site's product; staged product properties map onto these by name.
    public class SiteProduct : ProductContent
    {
        public string Brand { get; set; }

        public DateTime LaunchDate { get; set; }

        public bool IsDiscontinued { get; set; }
    }
}
