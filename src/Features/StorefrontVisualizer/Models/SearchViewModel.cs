/*
 * Search page model with the echoed form, the results and the type dropdown keyed by numeric type;
 * results stay null before a search.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Epi.Features.StorefrontVisualizer.Models
{
    public class SearchViewModel
    {
        public SearchFormModel FormModel { get; set; }
        public List<DocumentSummaryViewModel> DocumentSummaryViewModels { get; set; }
        public Dictionary<int, string> StagingTypes { get; set; }
    }
}
