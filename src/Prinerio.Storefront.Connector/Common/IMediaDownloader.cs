/*
 * Checks whether a url can be fetched and tries to download it as a MediaFile.
 */
namespace Prinerio.Storefront.Connector.Common
{
    public interface IMediaDownloader
    {
        bool CanDownload(string url);

        MediaFile TryDownload(string url);
    }
}
