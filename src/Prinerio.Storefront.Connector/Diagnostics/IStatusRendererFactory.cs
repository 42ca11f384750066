/*
 * Creates a status renderer that passes each status line to onStatusChanged.
 */
using System;

namespace Prinerio.Storefront.Connector.Diagnostics
{
    public interface IStatusRendererFactory
    {
        IStatusRenderer Create(IProfilingItem profilingItem, Action<string> onStatusChanged);
    }
}
