/*
 * Builds a tree of timed profiling items. Each node keeps only its own time, item count and
 * affected rows, and the public totals add up the whole subtree on every read. All children made
 * through CreateChild share the heartbeat and root of the item that started the tree.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Prinerio.Storefront.Connector.Diagnostics
{
    // Monitor adds the time spent; MonitorStep adds the time, one item and its affected rows.
    // The heartbeat (if any) receives the root item after each step and each new child.
    public class ProfilingItem : IRuntimeProfilingItem
    {
        private readonly List<ProfilingItem> _children = new List<ProfilingItem>();
        private readonly Action<IProfilingItem> _heartbeat;
        private readonly ProfilingItem _root;
        private TimeSpan _elapsed;
        private int _itemCount;
        private int _affectedRows;

        public ProfilingItem(string name, Action<IProfilingItem> heartbeat = null)
            : this(name, heartbeat, null)
        {
        }

        private ProfilingItem(string name, Action<IProfilingItem> heartbeat, ProfilingItem root)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            _heartbeat = heartbeat;
            // The public constructor passes null here, so a top-level item is its own root.
            _root = root ?? this;
        }

        public string Name { get; }

        /// <summary>
        /// Recomputed recursively on each read, e.g. an item's own 1s plus children of 2s and 3s
        /// gives 6s.
        /// </summary>
        public TimeSpan Elapsed => _children.Aggregate(_elapsed, (sum, child) => sum + child.Elapsed);

        public int ItemCount => _itemCount + _children.Sum(x => x.ItemCount);

        public int AffectedRows => _affectedRows + _children.Sum(x => x.AffectedRows);

        public IReadOnlyCollection<IProfilingItem> Children => _children;

        public IRuntimeProfilingItem CreateChild(string name)
        {
            var child = new ProfilingItem(name, _heartbeat, _root);
            _children.Add(child);
            // Fires after the child is attached, so a renderer that walks the latest children
            // already reaches it.
            _heartbeat?.Invoke(_root);
            return child;
        }

        public void Monitor(Action action)
        {
            Monitor(() =>
            {
                action();
                return true;
            });
        }

        public T Monitor<T>(Func<T> func)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                return func();
            }
            finally
            {
                // Added in finally, so time spent before an exception is still counted; repeated
                // calls accumulate.
                _elapsed += stopwatch.Elapsed;
            }
        }

        public void MonitorStep(Action action, int affectedRows = 1)
        {
            MonitorStep(() =>
            {
                action();
                return true;
            }, affectedRows);
        }

        public T MonitorStep<T>(Func<T> func, int affectedRows = 1)
        {
            var result = Monitor(func);
            // Reached only when func returns: an exception skips the count, the rows and the
            // heartbeat, though Monitor has already added the time.
            _itemCount++;
            _affectedRows += affectedRows;
            _heartbeat?.Invoke(_root);
            return result;
        }
    }
}
