/*
 * Holds a file's display name beside the temporary path of its bytes, and each reader opens its
 * own stream until disposal removes the file.
 */
using System;
using System.IO;

namespace Prinerio.Storefront.Connector.Common
{
    // A downloaded file kept in a temporary file, which Dispose deletes.
    public class MediaFile : IDisposable
    {
        private readonly string _path;

        public MediaFile(string name, string path)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            _path = path ?? throw new ArgumentNullException(nameof(path));
        }

        public string Name { get; }

        /// <summary>
        /// Each call opens a new read stream, which the caller disposes.
        /// </summary>
        public Stream GetStream()
        {
            return File.OpenRead(_path);
        }

        /// <summary>
        /// After this, GetStream throws because the file is gone.
        /// </summary>
        public void Dispose()
        {
            File.Delete(_path);
        }
    }
}
