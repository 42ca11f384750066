/*
 * Profiling item that times actions and creates children; MonitorStep also takes an affected-row
 * count, which defaults to one.
 */
using System;

namespace Prinerio.Storefront.Connector.Diagnostics
{
    public interface IRuntimeProfilingItem : IProfilingItem
    {
        void Monitor(Action action);

        T Monitor<T>(Func<T> func);

        void MonitorStep(Action action, int affectedRows = 1);

        T MonitorStep<T>(Func<T> func, int affectedRows = 1);

        IRuntimeProfilingItem CreateChild(string name);
    }
}
