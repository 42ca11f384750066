/*
 * Writes a profiling tree depth first as indented text. Each line's totals already include every
 * descendant, so a parent's figures are the sum of its subtree.
 */
using System.IO;

namespace Prinerio.Storefront.Connector.Diagnostics
{
    // One line per item, children indented by two spaces: "<name>: <n> items, <m> affected rows, hh:mm:ss.fff".
    public class TextReportRenderer : IReportRenderer
    {
        public void RenderReport(IProfilingItem root, TextWriter writer)
        {
            Render(root, writer, string.Empty);
        }

        internal static string Describe(IProfilingItem item)
        {
            // hh shows only the hours component, so days are not printed, e.g. 25 hours prints as
            // 01.
            return $"{item.Name}: {item.ItemCount} items, {item.AffectedRows} affected rows, {item.Elapsed:hh\\:mm\\:ss\\.fff}";
        }

        private static void Render(IProfilingItem item, TextWriter writer, string indent)
        {
            // Every line ends with \n, whatever the writer's NewLine is.
            writer.Write(indent + Describe(item) + "\n");
            foreach (var child in item.Children)
            {
                Render(child, writer, indent + "  ");
            }
        }
    }
}
