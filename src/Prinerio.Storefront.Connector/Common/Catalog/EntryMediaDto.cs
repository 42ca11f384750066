/*
 * Settable media set for one entry named by ParentRecordId; Media starts empty rather than null.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class EntryMediaDto : IEntryMediaDto
    {
        public string ParentRecordId { get; set; }

        public bool IsPartial { get; set; }

        public IEnumerable<IMediaDto> Media { get; set; } = new List<IMediaDto>();
    }
}
