/*
 * Posted search filters; a null Type means no type filter, and PagingSize caps the rows returned.
 */
namespace Prinerio.Storefront.Connector.Epi.Features.StorefrontVisualizer.Models
{
    public class SearchFormModel
    {
        public int? Type { get; set; }
        public string Query { get; set; }
        public int PagingSize { get; set; }
    }
}
