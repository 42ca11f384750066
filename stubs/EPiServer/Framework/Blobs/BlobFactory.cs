// Stand-in for EPiServer CMS (EPiServer.Framework.Blobs.BlobFactory): creates in-memory blobs with a new id inside the container.
using System;

namespace EPiServer.Framework.Blobs
{
    public class BlobFactory : IBlobFactory
    {
        public Blob CreateBlob(Uri id, string extension)
        {
            return new Blob(new Uri(id.AbsoluteUri.TrimEnd('/') + "/" + Guid.NewGuid().ToString("N") + extension));
        }
    }
}
