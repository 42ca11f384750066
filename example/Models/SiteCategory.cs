using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Example.Models
{
    // The site's category; staged category properties map onto these by name.
    public class SiteCategory : NodeContent
    {
        public string Description { get; set; }

        public bool IsFeatured { get; set; }

        public int SortIndex { get; set; }
    }
}
