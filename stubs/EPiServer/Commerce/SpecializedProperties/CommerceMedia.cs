// Stand-in for EPiServer Commerce (EPiServer.Commerce.SpecializedProperties.CommerceMedia): a media item linked to catalog content.
using System;
using EPiServer.Core;

namespace EPiServer.Commerce.SpecializedProperties
{
    public class CommerceMedia : ICloneable
    {
        public CommerceMedia(ContentReference assetLink, string assetType, string groupName, int sortOrder)
        {
            AssetLink = assetLink;
            AssetType = assetType;
            GroupName = groupName;
            SortOrder = sortOrder;
        }

        public ContentReference AssetLink { get; }

        public string AssetType { get; set; }

        public string GroupName { get; set; }

        public int SortOrder { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
