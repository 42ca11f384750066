/*
 * Pairs a document with its Data reformatted as indented JSON.
 */
namespace Prinerio.Storefront.Connector.Epi.Features.StorefrontVisualizer.Models
{
    public class DocumentWrapperViewModel
    {
        public DocumentViewModel DocumentViewModel { get; set; }
        public string Json { get; set; }
    }
}
