/*
 * Settable staged media item; SortOrder stays null when no position is given, and Properties
 * starts as an empty list instead of null.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class MediaDto : IMediaDto
    {
        public string Url { get; set; }

        public string ContentIdentifier { get; set; }

        public string AssetType { get; set; }

        public string GroupName { get; set; }

        public string Identifier { get; set; }

        public int? SortOrder { get; set; }

        public IEnumerable<IPropertyDto> Properties { get; set; } = new List<IPropertyDto>();
    }
}
