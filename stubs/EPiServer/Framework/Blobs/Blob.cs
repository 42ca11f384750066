// Stand-in for EPiServer CMS (EPiServer.Framework.Blobs.Blob): binary data kept in memory.
using System;
using System.IO;

namespace EPiServer.Framework.Blobs
{
    public class Blob
    {
        private byte[] _data = new byte[0];

        public Blob(Uri id)
        {
            ID = id ?? throw new ArgumentNullException(nameof(id));
        }

        public Uri ID { get; }

        public virtual void Write(Stream data)
        {
            using (var buffer = new MemoryStream())
            {
                data.CopyTo(buffer);
                _data = buffer.ToArray();
            }
        }

        public virtual Stream OpenRead()
        {
            return new MemoryStream(_data, false);
        }
    }
}
