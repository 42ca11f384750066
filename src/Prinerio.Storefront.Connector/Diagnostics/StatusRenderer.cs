using System;
using System.Linq;

namespace Prinerio.Storefront.Connector.Diagnostics
{
    // Status line: the path from the given item down its latest children, then the counts of the latest one,
    // e.g. "Catalog > Products > Writer: 57 items, 55 affected rows, 00:00:04.120".
    public class StatusRenderer : IStatusRenderer
    {
        private readonly Action<string> _onStatusChanged;

        public StatusRenderer(Action<string> onStatusChanged)
        {
            _onStatusChanged = onStatusChanged ?? throw new ArgumentNullException(nameof(onStatusChanged));
        }

        public void RenderStatus(IProfilingItem profilingItem)
        {
            var path = string.Empty;
            var current = profilingItem;
            while (current.Children.Count > 0)
            {
                path += current.Name + " > ";
                current = current.Children.Last();
            }

            _onStatusChanged(path + TextReportRenderer.Describe(current));
        }
    }
}
