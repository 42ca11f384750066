/*
 * Patch step in the import pipeline that renames each media item being added or updated to the
 * name of its file, leaving the other media untouched.
 */
using System.Collections.Generic;
using System.Linq;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class MediaNamePatcher<TEntryMediaDto, TEntry, TMedia> : IPatcher<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>
        where TEntryMediaDto : IEntryMediaDto
        where TEntry : CatalogContentBase, IAssetContainer
        where TMedia : MediaData
    {
        public IEnumerable<TransformedItem<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>> Patch(
            ImportContext context,
            IEnumerable<TransformedItem<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>> transformedItems,
            IRuntimeProfilingItem profilingItem)
        {
            foreach (var transformedItem in transformedItems)
            {
                // Items are produced lazily, so patching happens only as the caller enumerates the
                // result; each item is changed in place inside the profiling step and returned as
                // is.
                yield return profilingItem.MonitorStep(() =>
                {
                    PatchNames(transformedItem.Target.MediaToAdd);
                    PatchNames(transformedItem.Target.MediaToUpdate);

                    return transformedItem;
                });
            }
        }

        private static void PatchNames(IEnumerable<MediaAndFile<TMedia>> mediaAndFiles)
        {
            // Media without file information keep their current name.
            foreach (var mediaAndFile in mediaAndFiles.Where(x => x.FileInformation != null))
            {
                mediaAndFile.Media.Name = mediaAndFile.FileInformation.Name;
            }
        }
    }
}
