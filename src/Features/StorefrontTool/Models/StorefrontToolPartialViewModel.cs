/*
 * Per-tool data for the tools view: the name, tab and optional iframe URL, the top-level
 * activities, and a table made of column headers plus rows.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Tooling;

namespace Prinerio.Storefront.Connector.Epi.Features.StorefrontTool.Models
{
    public class StorefrontToolPartialViewModel
    {
        public string Name { get; set; }
        public IEnumerable<Activity> Activities { get; set; }
        public IEnumerable<string> Headers { get; set; }
        public IEnumerable<Row> Rows { get; set; }
        public string Tab { get; set; }
        public string IframeUrl { get; set; }
    }
}
