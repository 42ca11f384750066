/*
 * Uploading copies the file's stream into a new file in that folder and returns the full path as
 * the url, so download and delete work on the path directly.
 */
using System;
using System.IO;
using Prinerio.Storefront.Connector.Common;

namespace Prinerio.Storefront.Connector.Catalog
{
    // Keeps files between transformer and writer in <temp>/Storefront/Media; a file's url is its path there.
    public class TempFolderMediaStorage : IMediaStorage
    {
        /// <summary>
        /// Computed once per instance from the current user's temp path.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "Storefront", "Media");

        public FileInformation UploadMedia(MediaFile file)
        {
            // CreateDirectory does nothing when the folder exists, so every upload can call it.
            Directory.CreateDirectory(_folder);
            var extension = Path.GetExtension(file.Name);
            // A new GUID in 32-digit form plus the original extension, e.g. photo.jpg becomes
            // <guid>.jpg, so files with the same name don't overwrite each other.
            var path = Path.Combine(_folder, Guid.NewGuid().ToString("N") + extension);

            using (var source = file.GetStream())
            using (var target = File.Create(path))
            {
                source.CopyTo(target);
            }

            // The name stays the original one; only the url points at the copy.
            return new FileInformation(file.Name, extension, path);
        }

        public Stream DownloadMedia(string url)
        {
            return File.OpenRead(url);
        }

        public void DeleteMedia(string url)
        {
            File.Delete(url);
        }
    }
}
