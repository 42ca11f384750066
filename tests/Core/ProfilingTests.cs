/*
 * Checks the profiling items and the two renderers. A step's counts and time roll up to its root,
 * and every heartbeat passes the root. The text report indents children by two spaces, and the
 * status line names the path to the last child along with that child's own figures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Prinerio.Storefront.Connector.Diagnostics;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Core
{
    public class ProfilingTests
    {
        [Fact]
        public void Steps_count_items_and_affected_rows_rolled_up_to_the_root_with_heartbeats()
        {
            var beats = new List<IProfilingItem>();
            // The second argument is the heartbeat callback. Collecting its calls lets the test
            // check how many beats arrive and which item each one passes.
            var root = new ProfilingItem("Catalog", beats.Add);
            var step = root.CreateChild("Products");

            step.Monitor(() => { });
            Assert.Equal(5, step.Monitor(() => 5));
            step.MonitorStep(() => { });
            Assert.Equal("x", step.MonitorStep(() => "x", 3));
            step.MonitorStep(() => { }, affectedRows: 0);
            root.MonitorStep(() => { });

            // Monitor calls count nothing, each MonitorStep counts one item, and rows default to
            // one. That gives the step 3 items and 1 + 3 + 0 = 4 rows. The root adds its own
            // MonitorStep, giving 3 + 1 = 4 items and 4 + 1 = 5 rows.
            Assert.Equal(3, step.ItemCount);
            Assert.Equal(4, step.AffectedRows);
            Assert.Equal(4, root.ItemCount);
            Assert.Equal(5, root.AffectedRows);
            Assert.True(root.Elapsed >= step.Elapsed);
            Assert.Equal(5, beats.Count);
            Assert.All(beats, x => Assert.Same(root, x));
        }

        [Fact]
        public void Report_indents_children_and_status_follows_the_latest_child()
        {
            var tree = new Item("Catalog", 3, 2, 1500,
                new Item("Products", 2, 2, 1000),
                new Item("Prices", 1, 0, 500));
            var writer = new StringWriter();
            string status = null;

            new TextReportRenderer().RenderReport(tree, writer);
            new StatusRendererFactory().Create(tree, x => status = x).RenderStatus(tree);

            Assert.Equal(
                "Catalog: 3 items, 2 affected rows, 00:00:01.500\n" +
                "  Products: 2 items, 2 affected rows, 00:00:01.000\n" +
                "  Prices: 1 items, 0 affected rows, 00:00:00.500\n",
                writer.ToString());
            Assert.Equal("Catalog > Prices: 1 items, 0 affected rows, 00:00:00.500", status);
        }

        /// <summary>
        /// A fixed IProfilingItem whose values are set directly, so the rendered text is exact and
        /// does not depend on measured time.
        /// </summary>
        private class Item : IProfilingItem
        {
            public Item(string name, int items, int rows, int milliseconds, params IProfilingItem[] children)
            {
                Name = name;
                ItemCount = items;
                AffectedRows = rows;
                Elapsed = TimeSpan.FromMilliseconds(milliseconds);
                Children = children;
            }

            public string Name { get; }

            public TimeSpan Elapsed { get; }

            public int ItemCount { get; }

            public int AffectedRows { get; }

            public IReadOnlyCollection<IProfilingItem> Children { get; }
        }
    }
}
