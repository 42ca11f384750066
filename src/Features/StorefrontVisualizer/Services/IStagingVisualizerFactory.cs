/*
 * Declares the view-model queries behind a staging visualizer: document and set overviews capped
 * by a take count, single document or set summaries, filtered search, and the list of staging type
 * ids.
 */
using Prinerio.Storefront.Connector.Epi.Features.StorefrontVisualizer.Models;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Epi.Features.StorefrontVisualizer.Services
{
    public interface IStagingVisualizerFactory
    {
        IEnumerable<DocumentSummaryViewModel> DocumentOverview(int take);
        DocumentViewModel DocumentSummary(int id);
        IEnumerable<OverviewSetViewModel> SetOverview(int take);
        SetViewModel SetSummary(string group, int set);
        /// <summary>
        /// By default Search applies no type filter, uses an empty query and returns at most 15
        /// results.
        /// </summary>
        IEnumerable<DocumentSummaryViewModel> Search(int? type = null, string query = "", int take = 15);
        IEnumerable<int> StagingTypes();
    }
}
