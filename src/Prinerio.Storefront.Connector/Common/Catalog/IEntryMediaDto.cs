/*
 * A staged entry's media, keyed by the parent record id, with a partial flag.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IEntryMediaDto
    {
        string ParentRecordId { get; }

        bool IsPartial { get; }

        IEnumerable<IMediaDto> Media { get; }
    }
}
