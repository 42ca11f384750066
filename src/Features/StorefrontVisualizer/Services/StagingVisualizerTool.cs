/*
 * Visualizer tab that shows no table data or activities and instead embeds the visualizer
 * controller's Index page through its iframe URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Tooling;

namespace Prinerio.Storefront.Connector.Epi.Features.StorefrontVisualizer.Services
{
    public class StagingVisualizerTool : IStorefrontTool
    {
        public string Tab { get; } = "Visualizer";
        public int Priority => 10;
        public string Name => "Staging visualizer";
        /// <summary>
        /// Points at StorefrontVisualizerController's Index action.
        /// </summary>
        public string IframeUrl { get; } = "/StorefrontVisualizer/Index";

        public IEnumerable<string> Headers()
        {
            return Enumerable.Empty<string>();
        }

        public IEnumerable<Row> Rows()
        {
            return Enumerable.Empty<Row>();
        }

        public IEnumerable<Activity> Activities()
        {
            return Enumerable.Empty<Activity>();
        }
    }
}
