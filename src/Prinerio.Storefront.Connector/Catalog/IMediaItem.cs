/*
 * Media content that keeps its content identifier and its source url.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    public interface IMediaItem
    {
        string ContentIdentifier { get; set; }

        string SourceUrl { get; set; }
    }
}
