/*
 * Copies category names from the source tree onto the category nodes about to be saved. For each
 * target, every source node with the same RecordId has its Name written to the target node's
 * DisplayName. The nodes are mutated in place and the same item is yielded.
 */
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class CategoryTreeNamePatcher<TCategoryTreeDto, TCategory> :
        IPatcher<TCategoryTreeDto, IReadOnlyCollection<CategoryToSave<TCategory>>>
        where TCategoryTreeDto : ICategoryTreeDto
        where TCategory : NodeContent
    {
        public IEnumerable<TransformedItem<TCategoryTreeDto, IReadOnlyCollection<CategoryToSave<TCategory>>>> Patch(
            ImportContext context,
            IEnumerable<TransformedItem<TCategoryTreeDto, IReadOnlyCollection<CategoryToSave<TCategory>>>>
                transformedItems,
            IRuntimeProfilingItem profilingItem)
        {
            foreach (TransformedItem<TCategoryTreeDto, IReadOnlyCollection<CategoryToSave<TCategory>>> transformedItem
                in transformedItems)
            {
                yield return profilingItem.MonitorStep(() =>
                {
                    foreach (CategoryToSave<TCategory> target in transformedItem.Target)
                    {
                        // RecordId is matched with string equality, so the comparison is
                        // case-sensitive. If several source nodes share a RecordId, the last one's
                        // name wins. A target with no match keeps its DisplayName. Each target
                        // scans the whole source list.
                        foreach (ICategoryNodeDto update in transformedItem.Source.Categories.Where(x =>
                            x.RecordId == target.RecordId))
                        {
                            target.Node.DisplayName = update.Name;
                        }
                    }

                    return transformedItem;
                });
            }
        }
    }
}
