/*
 * Settable form of a category deletion: the staged record id to remove.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class CategoryNodeDeletionDto : ICategoryNodeDeletionDto
    {
        public string RecordId { get; set; }
    }
}
