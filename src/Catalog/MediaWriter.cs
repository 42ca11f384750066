/*
 * Writes imported media onto catalog entries, one entry per transformed item. Write loads the
 * language selector, the category-to-folder map and a fallback folder into fields once per run.
 * WriteItem then changes each entry's media list in a fixed order: it unlinks removed media, saves
 * and relocates updated media, and creates new media in the entry's folder. After that it
 * publishes the entry and only then deletes the removed media content. The protected virtual
 * members hold every repository, blob and storage call, so a subclass can change persistence or
 * how the folder is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Logging;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.SpecializedProperties;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Framework.Blobs;
using EPiServer.Security;
using log4net;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class MediaWriter<TEntryMediaDto, TEntry, TMedia> : IWriter<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>
        where TEntryMediaDto : Common.Catalog.IEntryMediaDto
        where TEntry : CatalogContentBase, IAssetContainer
        where TMedia : MediaData
    {
        private readonly IMediaHierarchyService _mediaHierarchyService;
        private readonly ILogMessageBuilder _logMessageBuilder;
        private readonly IBlobFactory _blobFactory;
        private readonly IContentRepository _contentRepository;
        private readonly IMediaStorage _mediaStorage;
        private readonly LanguageSelectorFactory _languageSelectorFactory;
        private readonly ILog _log;

        /// <summary>
        /// These three fields are set at the start of each Write enumeration and read by
        /// GetContentFolder. An overlapping Write on the same instance replaces them for both runs.
        /// </summary>
        private LanguageSelector _languageSelector;
        private Dictionary<ContentReference, ContentReference> _categoryToContentFolder;
        private ContentReference _contentFolderFallback;

        public MediaWriter(IBlobFactory blobFactory, 
            IContentRepository contentRepository, 
            IMediaStorage mediaStorage, 
            LanguageSelectorFactory languageSelectorFactory,
            IMediaHierarchyService mediaHierarchyService,
            IStorefrontLoggerFactory loggerFactory,
            ILogMessageBuilder logMessageBuilder)
        {
            _blobFactory = blobFactory ?? throw new ArgumentNullException(nameof(blobFactory));
            _contentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
            _mediaStorage = mediaStorage ?? throw new ArgumentNullException(nameof(mediaStorage));
            _languageSelectorFactory = languageSelectorFactory ?? throw new ArgumentNullException(nameof(languageSelectorFactory));
            _mediaHierarchyService = mediaHierarchyService ?? throw new ArgumentNullException(nameof(mediaHierarchyService));
            _log = loggerFactory?.ProgressLog ?? throw new ArgumentNullException(nameof(loggerFactory));
            _logMessageBuilder = logMessageBuilder ?? throw new ArgumentNullException(nameof(logMessageBuilder));
        }

        /// <summary>
        /// This is an iterator, so nothing here runs, not even the null check, until the caller
        /// starts enumerating. Each item is written before it is yielded, so a consumer that stops
        /// early leaves the later items unwritten.
        /// </summary>
        public IEnumerable<TransformedItem<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>> Write(ImportContext context, IEnumerable<TransformedItem<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            profilingItem.Monitor(() =>
            {
                _languageSelector = _languageSelectorFactory.Create(context.Language);
                _categoryToContentFolder = _mediaHierarchyService.GetCategoryToContentFolderMapping(_languageSelector);
                _contentFolderFallback = _mediaHierarchyService.GetContentFolderFallback(_languageSelector);
            });

            if (transformedItems == null) { throw new ArgumentNullException(nameof(transformedItems)); }

            foreach (var transformedItem in transformedItems)
            {
                profilingItem.MonitorStep(() => { WriteItem(transformedItem.Target); });
                yield return transformedItem;
            }
        }

        private void WriteItem(EntryMediaToSave<TEntry, TMedia> item)
        {
            // An item with nothing to add, update or remove is skipped, so its entry is not
            // republished.
            if (item.MediaToAdd.Count + item.MediaToRemove.Count + item.MediaToUpdate.Count == 0) { return; }
            var entry = item.Entry;

            // Unlink, update and add only change the in-memory entry and save media content. The
            // entry itself is saved once, afterwards.
            UnlinkMedia(entry, item.MediaToRemove);
            UpdateMedia(entry, item.MediaToUpdate);
            AddMedia(entry, item.MediaToAdd);

            SaveEntry(entry);
            _log.Info(_logMessageBuilder.Save(entry));
            // Removed media are deleted only after the published entry has dropped its links to
            // them.
            RemoveMedia(item.MediaToRemove);
            _log.Info(_logMessageBuilder.Done(entry));
        }

        private static void UnlinkMedia(TEntry entry, IEnumerable<ContentReference> mediaLinks)
        {
            // Matching uses exact ContentReference equality on AssetLink. Duplicate links in the
            // input collapse into one set entry.
            var removeSet = mediaLinks.ToHashSet();
            entry.CommerceMediaCollection.RemoveWhere(x => removeSet.Contains(x.AssetLink));
        }

        private void UpdateMedia(TEntry entry, IEnumerable<MediaAndFile<TMedia>> mediaItems)
        {
            var contentFolder = GetContentFolder(entry);

            foreach (var mediaItem in mediaItems)
            {
                // The media, and its file if one is present, is saved before the folder check. A
                // move therefore acts on the saved reference.
                var contentReference = SaveMediaAndFile(mediaItem);

                if (contentFolder != null && mediaItem.Media.ParentLink != contentFolder)
                {
                    contentReference = MoveMedia(contentReference, contentFolder);
                }

                // The match ignores the work id because the reference returned by save or move may
                // point at a specific version. If the entry has no matching link, the media stays
                // saved and moved, but no metadata is copied.
                var commerceMedia = entry.CommerceMediaCollection.FirstOrDefault(x => x.AssetLink.CompareToIgnoreWorkID(contentReference));
                if (commerceMedia == null) { continue; }

                commerceMedia.GroupName = mediaItem.GroupName;
                commerceMedia.AssetType = mediaItem.AssetType;

                // A missing SortOrder leaves the existing order unchanged, while group name and
                // asset type are always overwritten.
                if (mediaItem.SortOrder.HasValue)
                {
                    commerceMedia.SortOrder = mediaItem.SortOrder.Value;
                }
            }
        }

        private void AddMedia(TEntry entry, IEnumerable<MediaAndFile<TMedia>> mediaItems)
        {
            var containerFolder = GetContentFolder(entry);
            // The counter advances for every item, even those with their own SortOrder. For
            // example, orders null, 5, null give 0, 5, 2.
            var defaultSortOrder = 0;

            foreach (var mediaItem in mediaItems)
            {
                if (containerFolder != null)
                {
                    // The parent is set before the save, so the new media is created directly in
                    // the folder. A null folder keeps whatever parent the media already has.
                    mediaItem.Media.ParentLink = containerFolder;
                }

                var sortOrder = mediaItem.SortOrder ?? defaultSortOrder;

                var commerceMedia = new CommerceMedia(SaveMediaAndFile(mediaItem), 
                    mediaItem.AssetType, 
                    mediaItem.GroupName, 
                    sortOrder);

                entry.CommerceMediaCollection.Add(commerceMedia);
                defaultSortOrder++;
            }
        }

        protected virtual ContentReference MoveMedia(ContentReference media, ContentReference destination)
        {
            // With NoAccess for both access checks, the move needs no permission from the current
            // user.
            return _contentRepository.Move(media, destination, AccessLevel.NoAccess, AccessLevel.NoAccess);
        }

        private ContentReference SaveMediaAndFile(MediaAndFile<TMedia> mediaItem)
        {
            var media = mediaItem.Media;

            if (mediaItem.FileInformation != null)
            {
                SaveFile(mediaItem, media);
            }

            return SaveMedia(media);
        }

        protected virtual void SaveFile(MediaAndFile<TMedia> mediaItem, TMedia media)
        {
            // The blob is created in the media's own binary container and keeps the source file's
            // extension.
            var blob = _blobFactory.CreateBlob(media.BinaryDataContainer, mediaItem.FileInformation.Extension);
            
            using (var fileStream = _mediaStorage.DownloadMedia(mediaItem.FileInformation.Url))
            {
                blob.Write(fileStream);
            }
            // The staged file is deleted only after the blob has been written. If the download or
            // write throws, the staged file stays in storage.
            _mediaStorage.DeleteMedia(mediaItem.FileInformation.Url);

            // The blob is only attached here. It is persisted when SaveMedia saves the media.
            media.BinaryData = blob;
        }

        protected virtual ContentReference SaveMedia(TMedia media)
        {
            // The media is saved over its current version without validation, and it is not
            // published.
            return _contentRepository.Save(media, SaveAction.SkipValidation | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
        }

        protected virtual ContentReference SaveEntry(TEntry entry)
        {
            return _contentRepository.Save(entry, SaveAction.Publish, AccessLevel.NoAccess);
        }

        protected virtual void RemoveMedia(IEnumerable<ContentReference> mediaToRemove)
        {
            foreach (var mediaReference in mediaToRemove)
            {
                // The true flag forces the delete even if other content still references the
                // media.
                _contentRepository.Delete(mediaReference, true, AccessLevel.NoAccess);
            }
        }

        private ContentReference GetContentFolder(TEntry entry)
        {
            // When the entry's category has no mapping, the fallback folder is used. That fallback
            // may be null, and callers then leave the media where it is.
            return _categoryToContentFolder.GetValueOr(
                GetCategoryReference(entry), 
                missingReference => _contentFolderFallback);
        }

        protected virtual ContentReference GetCategoryReference(TEntry entry)
        {
            // By default the category is the entry's direct parent. Override this for entries that
            // live under another node.
            return entry.ParentLink;
        }
    }
}
