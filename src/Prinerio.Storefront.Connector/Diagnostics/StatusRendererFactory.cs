/*
 * Creates a new StatusRenderer around the given callback on each call.
 */
using System;

namespace Prinerio.Storefront.Connector.Diagnostics
{
    public class StatusRendererFactory : IStatusRendererFactory
    {
        public IStatusRenderer Create(IProfilingItem profilingItem, Action<string> onStatusChanged)
        {
            return new StatusRenderer(onStatusChanged);
        }
    }
}
