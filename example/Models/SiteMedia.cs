using EPiServer.Core;
using Prinerio.Storefront.Connector.Catalog;

namespace Prinerio.Storefront.Example.Models
{
    // The site's media file: where it was downloaded from and the hash of its bytes.
    public class SiteMedia : MediaData, IMediaItem
    {
        public string ContentIdentifier { get; set; }

        public string SourceUrl { get; set; }

        public string AltText { get; set; }
    }
}
