/*
 * A staged media deletion: the owning entry's record id and the media url.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IMediaDeletionDto
    {
        string ParentRecordId { get; }

        string Url { get; }
    }
}
