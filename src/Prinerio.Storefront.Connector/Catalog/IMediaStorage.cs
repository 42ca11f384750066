/*
 * Stores media between steps: upload returns file information, whose url then reads or deletes the
 * copy.
 */
using System.IO;
using Prinerio.Storefront.Connector.Common;

namespace Prinerio.Storefront.Connector.Catalog
{
    public interface IMediaStorage
    {
        FileInformation UploadMedia(MediaFile file);

        Stream DownloadMedia(string url);

        void DeleteMedia(string url);
    }
}
