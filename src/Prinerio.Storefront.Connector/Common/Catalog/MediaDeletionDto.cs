/*
 * A staged media deletion: a parent record id and a URL.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class MediaDeletionDto : IMediaDeletionDto
    {
        public string ParentRecordId { get; set; }

        public string Url { get; set; }
    }
}
