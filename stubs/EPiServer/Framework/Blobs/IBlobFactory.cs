// Stand-in for EPiServer CMS (EPiServer.Framework.Blobs.IBlobFactory): creates blobs in a container.
using System;

namespace EPiServer.Framework.Blobs
{
    public interface IBlobFactory
    {
        Blob CreateBlob(Uri id, string extension);
    }
}
