/*
 * Data for the overview page: recent documents and recent group and set combinations.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Epi.Features.StorefrontVisualizer.Models
{
    public class OverviewViewModel
    {
        public IEnumerable<DocumentSummaryViewModel> LatestDocuments { get; set; }
        public IEnumerable<OverviewSetViewModel> LatestSets { get; set; }
    }
}
