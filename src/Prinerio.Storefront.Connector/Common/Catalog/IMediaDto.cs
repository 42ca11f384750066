/*
 * A staged media item: its url, identifiers, asset type, group, an optional sort position and its
 * properties.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IMediaDto
    {
        string Url { get; }

        string ContentIdentifier { get; }

        string AssetType { get; }

        string GroupName { get; }

        string Identifier { get; }

        int? SortOrder { get; }

        IEnumerable<IPropertyDto> Properties { get; }
    }
}
