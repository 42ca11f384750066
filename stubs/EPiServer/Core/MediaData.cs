// Stand-in for EPiServer CMS (EPiServer.Core.MediaData): a media item with its binary data.
using System;
using EPiServer.Framework.Blobs;

namespace EPiServer.Core
{
    public abstract class MediaData : ContentData, IContent
    {
        private readonly Guid _contentGuid = Guid.NewGuid();

        public virtual Blob BinaryData { get; set; }

        /// <summary>
        /// Uses a random GUID per instance; EPiServer builds this from the content's ContentGuid.
        /// </summary>
        public virtual Uri BinaryDataContainer => new Uri("epi.fx.blob://default/" + _contentGuid.ToString("N"));
    }
}
