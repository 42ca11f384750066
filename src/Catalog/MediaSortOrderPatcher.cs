/*
 * Reorders an entry's commerce media after an import. Media that carry an explicit sort order land
 * at that position, and the rest fill the remaining slots. Items pass through lazily, the sorting
 * changes the entry's own media collection, and the item is then yielded as is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.SpecializedProperties;
using EPiServer.Core;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class MediaSortOrderPatcher<TEntryMediaDto, TEntry, TMedia> : IPatcher<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>
        where TEntryMediaDto : IEntryMediaDto
        where TEntry : CatalogContentBase, IAssetContainer
        where TMedia : MediaData
    {
        public IEnumerable<TransformedItem<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>> Patch(ImportContext context, IEnumerable<TransformedItem<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            foreach (var transformedItem in transformedItems)
            {
                // Sorting is skipped when no updated media has a sort order or the entry has no
                // media, so the array sized from the collection is never empty.
                if (transformedItem.Target.MediaToUpdate.Any(x => x.SortOrder != null)
                    && transformedItem.Target.Entry.CommerceMediaCollection.Any())
                {
                    SortMedia(transformedItem.Target.Entry, transformedItem.Target.MediaToUpdate.Where(x => x.SortOrder != null));
                }

                yield return transformedItem;
            }
        }

        private void SortMedia(TEntry entry, IEnumerable<MediaAndFile<TMedia>> mediaItems)
        {
            var sortArray = new CommerceMedia[entry.CommerceMediaCollection.Count];
            foreach (var mediaItem in mediaItems)
            {
                var contentReference = mediaItem.Media.ContentLink;

                // Compares asset links while ignoring the work id, so links that differ only by
                // work id still match.
                var commerceMediaItem = entry.CommerceMediaCollection.FirstOrDefault(x => x.AssetLink.CompareToIgnoreWorkID(contentReference));
                if (commerceMediaItem != null)
                {
                    commerceMediaItem.GroupName = mediaItem.GroupName;
                    commerceMediaItem.AssetType = mediaItem.AssetType;

                    if (mediaItem.SortOrder != null)
                    {
                        commerceMediaItem.SortOrder = mediaItem.SortOrder.Value;
                        // The position is clamped to the last slot; with three media and a sort
                        // order of 7, the item goes to index 2.
                        sortArray[Math.Min(commerceMediaItem.SortOrder, sortArray.Length - 1)] = commerceMediaItem;
                    }
                }
            }

            var startAt = 0;
            foreach (var media in entry.CommerceMediaCollection.Where(x => !sortArray.Contains(x)))
            {
                // Skips slots already taken by explicitly ordered media, so unordered media fill
                // the gaps in their collection order.
                while (sortArray[startAt] != null)
                    startAt++;
                sortArray[startAt++] = media;
            }

            for (var i = 0; i < sortArray.Length; i++)
            {
                // Rewrites each sort order to its array index, so the final orders run from 0 to
                // count minus one.
                sortArray[i].SortOrder = i;
            }
        }
    }
}
