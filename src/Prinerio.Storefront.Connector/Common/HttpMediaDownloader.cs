/*
 * Fetches media over http or https into a new temporary file and wraps it as a MediaFile named
 * after the URL's last path segment. CanDownload checks that a URL is absolute http or https.
 * TryDownload downloads into the temporary file and leaves it in place for the MediaFile. On a
 * WebException it deletes the file, logs a warning to the progress log and returns null. On any
 * other exception it deletes the file and rethrows.
 */
using System;
using System.IO;
using System.Net;
using log4net;
using Prinerio.Storefront.Connector.Logging;

namespace Prinerio.Storefront.Connector.Common
{
    // Downloads http(s) URLs into a temporary file; a failed download is logged and gives null.
    public class HttpMediaDownloader : IMediaDownloader
    {
        private readonly ILog _log;

        public HttpMediaDownloader(IStorefrontLoggerFactory loggerFactory)
        {
            _log = loggerFactory?.ProgressLog ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        public bool CanDownload(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        public MediaFile TryDownload(string url)
        {
            var path = Path.GetTempFileName();
            try
            {
                using (var client = new WebClient())
                {
                    client.DownloadFile(url, path);
                }

                var uri = new Uri(url);
                var name = Path.GetFileName(Uri.UnescapeDataString(uri.AbsolutePath));
                return new MediaFile(name.Length > 0 ? name : uri.Host, path);
            }
            catch (WebException e)
            {
                File.Delete(path);
                _log.Warn($"Could not download media {url}: {e.Message}");
                return null;
            }
            catch
            {
                File.Delete(path);
                throw;
            }
        }
    }
}
