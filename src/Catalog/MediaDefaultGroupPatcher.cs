/*
 * Gives a group name to media about to be added or updated on catalog entries, and otherwise
 * yields each transformed item back unchanged. Items are handled lazily, one at a time as the
 * caller enumerates, and the work for each one is timed through the profiling item.
 */
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class MediaDefaultGroupPatcher<TEntryMediaDto, TEntry, TMedia> : IPatcher<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>
        where TEntryMediaDto : IEntryMediaDto
        where TEntry : CatalogContentBase, IAssetContainer
        where TMedia : MediaData
    {
        public IEnumerable<TransformedItem<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>> Patch(ImportContext context, IEnumerable<TransformedItem<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            foreach (var transformedItem in transformedItems)
            {
                yield return profilingItem.MonitorStep(() =>
                {
                    // Only media with a null or empty group get "default"; group names that are
                    // already set stay as they are.
                    foreach (var mediaItem in transformedItem.Target.MediaToAdd.Concat(transformedItem.Target.MediaToUpdate))
                    {
                        if (string.IsNullOrEmpty(mediaItem.GroupName))
                        {
                            mediaItem.GroupName = "default";
                        }
                    }

                    return transformedItem;
                });
            }
        }
    }
}
