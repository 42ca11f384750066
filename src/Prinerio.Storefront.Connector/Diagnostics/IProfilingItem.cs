using System;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Diagnostics
{
    public interface IProfilingItem
    {
        string Name { get; }

        // Elapsed, ItemCount and AffectedRows include those of the children.
        TimeSpan Elapsed { get; }

        int ItemCount { get; }

        int AffectedRows { get; }

        IReadOnlyCollection<IProfilingItem> Children { get; }
    }
}
