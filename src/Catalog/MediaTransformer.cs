/*
 * Builds, for each catalog entry named in the incoming media data, a save plan listing media to
 * add, media to update and asset links to remove. Transform prepares the language selector and the
 * category-to-folder mapping, then splits the items into chunks and returns a lazy sequence. Each
 * chunk loads its entries by code, and TransformEntry compares the incoming media URLs with the
 * entry's existing media. TryTransformMediaItem then reuses, downloads and uploads, or drops each
 * media item. The other methods read the fields that Transform sets, so Transform must run before
 * any result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Epi.Extensions;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Settings;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Web;
using Mediachase.Commerce.Catalog;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    /// <summary>
    /// Subclasses supply two code resolvers, and they must give the same string for one product.
    /// Entries are loaded by the DTO code and keyed by the entry code, then matched back using the
    /// DTO code.
    /// </summary>
    public abstract class MediaTransformer<TEntryMediaDto, TEntry, TMedia> : ITransformer<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>
        where TEntryMediaDto : IEntryMediaDto
        where TEntry : CatalogContentBase, IAssetContainer
        where TMedia : MediaData, IMediaItem
    {
        private readonly ReferenceConverter _referenceConverter;
        private readonly IContentRepository _contentRepository;
        private readonly IContentTypeRepository _contentTypeRepository;
        private readonly LanguageSelectorFactory _languageSelectorFactory;
        private readonly SiteDefinition _siteDefinition;
        private readonly IMediaStorage _mediaStorage;
        private readonly IMediaHierarchyService _mediaHierarchyService;
        private readonly IPipelineSettings _pipelineSettings;
        private readonly IReadOnlyCollection<IMediaDownloader> _mediaDownloaders;
        private readonly IContentIdentifierHasher _contentIdentifierHasher;

        /// <summary>
        /// These fields are set on each Transform call and read later, while the returned sequence
        /// is enumerated.
        /// </summary>
        private ILanguageSelector _languageSelector;
        private IRuntimeProfilingItem _profilingItem;
        private Dictionary<ContentReference, ContentReference> _categoryToContentFolder;
        private ContentReference _contentFolderFallback;

        protected abstract string ResolveCode(TEntryMediaDto entryMediaDto);

        protected abstract string ResolveCode(TEntry entry);

        protected MediaTransformer(ReferenceConverter referenceConverter,
            IContentRepository contentRepository,
            IContentTypeRepository contentTypeRepository,
            LanguageSelectorFactory languageSelectorFactory,
            SiteDefinition siteDefinition,
            IEnumerable<IMediaDownloader> mediaDownloaders,
            IMediaStorage mediaStorage,
            IMediaHierarchyService mediaHierarchyService,
            IPipelineSettings pipelineSettings,
            IContentIdentifierHasher contentIdentifierHasher)
        {
            // Checked on its own because the value is copied with ToArray rather than stored.
            if (mediaDownloaders == null)
            {
                throw new ArgumentNullException(nameof(mediaDownloaders));
            }

            _contentIdentifierHasher =
                contentIdentifierHasher ?? throw new ArgumentNullException(nameof(contentIdentifierHasher));
            _referenceConverter = referenceConverter ?? throw new ArgumentNullException(nameof(referenceConverter));
            _contentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
            _contentTypeRepository = contentTypeRepository ?? throw new ArgumentNullException(nameof(contentTypeRepository));
            _languageSelectorFactory = languageSelectorFactory ?? throw new ArgumentNullException(nameof(languageSelectorFactory));
            _siteDefinition = siteDefinition ?? throw new ArgumentNullException(nameof(siteDefinition));
            _mediaStorage = mediaStorage ?? throw new ArgumentNullException(nameof(mediaStorage));
            _mediaHierarchyService = mediaHierarchyService ?? throw new ArgumentNullException(nameof(mediaHierarchyService));
            _pipelineSettings = pipelineSettings ?? throw new ArgumentNullException(nameof(pipelineSettings));
            // The downloaders are copied once, and their order sets priority: the first one that
            // accepts a URL is the only one tried.
            _mediaDownloaders = mediaDownloaders.ToArray();
        }

        /// <summary>
        /// Zero by default, which means the pipeline setting is used; an override returning a
        /// positive value replaces it.
        /// </summary>
        protected virtual int PagingSize { get; private set; }

        public IEnumerable<TransformedItem<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>> Transform(ImportContext context,
            IEnumerable<TEntryMediaDto> items,
            IRuntimeProfilingItem profilingItem)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            // Kept so that TransformChunk can profile its work through the same item.
            this._profilingItem = profilingItem;
            this._profilingItem.Monitor(() =>
            {
                this._languageSelector = this._languageSelectorFactory.Create(context.Language);
                this._categoryToContentFolder = this._mediaHierarchyService.GetCategoryToContentFolderMapping(this._languageSelector);
                this._contentFolderFallback = this._mediaHierarchyService.GetContentFolderFallback(this._languageSelector);
            });

            // For example, with PagingSize 0 and a pipeline paging size of 100, 250 items are
            // handled as chunks of 100, 100 and 50.
            var pagingSize = PagingSize > 0 ? PagingSize : _pipelineSettings.PagingSize;

            return items
                .ToChunks(pagingSize)
                .SelectMany(TransformChunk);
        }

        private IEnumerable<TransformedItem<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>>
            TransformChunk(IReadOnlyCollection<TEntryMediaDto> items)
        {
            var entries = this._profilingItem.Monitor(() =>
            {
                // A code with no catalog entry yields an empty link, and the next step drops it.
                var toResolve = items.Select(this.ResolveCode).Select(code => this._referenceConverter.GetContentLink(code));

                // Distinct makes several DTOs for one entry load that entry only once.
                var contentReferences = toResolve
                    .Where(link => !link.IsEmpty())
                    .Distinct();

                // Cast throws if a link resolves to content that is not a TEntry. The dictionary
                // ignores case, and ToDictionary throws if two loaded entries resolve to the same
                // code.
                return _contentRepository
                    .GetItems(contentReferences, this._languageSelector.Language)
                    .Cast<TEntry>()
                    .ToDictionary(this.ResolveCode, StringComparer.OrdinalIgnoreCase);
            });

            // Items whose code matched no loaded entry are silently dropped, so a chunk can yield
            // fewer results than it has items. Duplicate DTOs for one entry each produce a result
            // with its own clone.
            var itemsToImport = items
                .Select(item => (item, code: ResolveCode(item)))
                .Select(c => (c.item, entry: entries.GetValueOrDefault(c.code)))
                .Where(c => c.entry != null);

            // Each entry is cloned to a writable copy so that later changes do not touch the
            // read-only instance returned by the repository.
            return itemsToImport.Select(
                c => this._profilingItem.MonitorStep(() => TransformEntry(c.item, (TEntry)c.entry.CreateWritableClone()), 1));
        }

        private TransformedItem<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>> TransformEntry(TEntryMediaDto item,
            TEntry entry)
        {
            // This set is used only to decide which existing media to remove.
            HashSet<string> urlsToImport = item.Media
                                               .ToHashSet(x => x.Url, StringComparer.OrdinalIgnoreCase);

            IDictionary<string, TMedia> existingFiles = LoadExistingFiles(entry);

            // Null results from failed downloads are dropped. New media from CreateNew has no
            // content link yet, so it lands under true (add); clones of existing media land under
            // false (update), even when they carry no new file.
            ILookup<bool, MediaAndFile<TMedia>> result = item
                                                         .Media
                                                         .Select(x => TryTransformMediaItem(x, existingFiles.GetValueOrDefault(x.Url), entry))
                                                         .Where(x => x != null)
                                                         .ToLookup(x => x.Media.ContentLink.IsEmpty());

            MediaAndFile<TMedia>[] mediaToAdd = result[true].ToArray();
            MediaAndFile<TMedia>[] mediaToUpdate = result[false].ToArray();

            var mediaToRemove = new ContentReference[] { };
            // A partial import keeps existing media that the DTO does not mention. For example,
            // with existing URLs a and b and incoming URLs b and c, a full import removes a, adds
            // c and updates b. A URL that is still listed but failed to download is not removed.
            if (!item.IsPartial)
            {
                mediaToRemove = existingFiles.Values
                                             .Where(x => !urlsToImport.Contains(x.SourceUrl))
                                             .Select(x => x.ContentLink)
                                             .ToArray();
            }

            var toSave = new EntryMediaToSave<TEntry, TMedia>(entry, mediaToAdd, mediaToUpdate, mediaToRemove);

            return new TransformedItem<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>(item,
                toSave);
        }

        private MediaAndFile<TMedia> TryTransformMediaItem(IMediaDto mediaDto,
            TMedia existingMedia,
            TEntry entry)
        {
            // With the base ShouldTryToDownload, this branch is taken only when existingMedia has
            // a non-empty identifier, so existingMedia is not null here.
            if (!ShouldTryToDownload(mediaDto, existingMedia))
            {
                return new MediaAndFile<TMedia>((TMedia)existingMedia.CreateWritableClone(),
                                                null,
                                                mediaDto.AssetType,
                                                mediaDto.GroupName,
                                                mediaDto.Identifier,
                                                mediaDto.SortOrder);
            }

            // A null result comes from two cases, no downloader accepting the URL or a failed
            // download, and either one drops the item.
            MediaFile downloadedFile = _mediaDownloaders
                                       .FirstOrDefault(x => x.CanDownload(mediaDto.Url))?.TryDownload(mediaDto.Url);

            if (downloadedFile == null)
            {
                return null;
            }

            TMedia media;
            FileInformation uploaded;
            string contentIdentifier;

            // The downloaded file is disposed when this block ends, so hashing and uploading must
            // both happen inside it.
            using (downloadedFile)
            {
                contentIdentifier = GetContentIdentifier(mediaDto, downloadedFile);

                if (existingMedia != null)
                {
                    media = (TMedia)existingMedia.CreateWritableClone();
                    // This is the folder the media is expected to sit in, taken from the entry's
                    // category. It falls back to the default folder when the category has no
                    // mapping.
                    ContentReference contentFolder = _categoryToContentFolder.GetValueOr(GetCategoryReference(entry),
                                                                                         missingReference => _contentFolderFallback);

                    // If the content is the same and the media already sits in the expected
                    // folder, no upload happens. The clone is returned with no file, and it is
                    // treated as an update. Either difference leads to a new upload.
                    if (string.Equals(contentIdentifier,
                                      media.ContentIdentifier,
                                      StringComparison.OrdinalIgnoreCase) &&
                        media.ParentLink.CompareToIgnoreWorkID(contentFolder))
                    {
                        return new MediaAndFile<TMedia>(media,
                                                        null,
                                                        mediaDto.AssetType,
                                                        mediaDto.GroupName,
                                                        mediaDto.Identifier,
                                                        mediaDto.SortOrder);
                    }
                }
                else
                {
                    // The new media starts under the global assets root with an empty content
                    // link, which places it in the add list.
                    media = CreateNew(mediaDto.Url);
                }

                uploaded = _mediaStorage.UploadMedia(downloadedFile);
            }

            // The stored identifier is what the next run compares in ShouldTryToDownload.
            media.ContentIdentifier = contentIdentifier;

            return new MediaAndFile<TMedia>(media,
                                            uploaded,
                                            mediaDto.AssetType,
                                            mediaDto.GroupName,
                                            mediaDto.Identifier,
                                            mediaDto.SortOrder);
        }

        /// <summary>
        /// An identifier supplied in the DTO wins. The stream is hashed only when the DTO has none.
        /// </summary>
        private string GetContentIdentifier(IMediaDto mediaDto,
            MediaFile downloadedFile)
        {
            if (!string.IsNullOrEmpty(mediaDto.ContentIdentifier))
            {
                return mediaDto.ContentIdentifier;
            }

            using (var stream = downloadedFile.GetStream())
            {
                return _contentIdentifierHasher.GenerateHash(stream);
            }
        }

        private IDictionary<string, TMedia> LoadExistingFiles(TEntry content)
        {
            // Assets that are not TMedia, or that have a blank source URL, are left out here. They
            // therefore never appear in the remove list. ToDictionary throws if two assets share a
            // source URL, ignoring case.
            IEnumerable<ContentReference> assetLinks = content.CommerceMediaCollection.Select(x => x.AssetLink);

            return _contentRepository
                   .GetItems(assetLinks, _languageSelector.Language)
                   .OfType<TMedia>()
                   .Where(x => !string.IsNullOrWhiteSpace(x.SourceUrl))
                   .ToDictionary(x => x.SourceUrl, StringComparer.OrdinalIgnoreCase);
        }

        private TMedia CreateNew(string sourceUrl)
        {
            // The content type is looked up from TMedia itself, and GetDefault creates an unsaved
            // instance in the current language.
            ContentType contentType = this._contentTypeRepository.Load(typeof(TMedia));
            var media = this._contentRepository.GetDefault<TMedia>(this._siteDefinition.GlobalAssetsRoot, contentType.ID, _languageSelector.Language);
            media.SourceUrl = sourceUrl;

            return media;
        }

        /// <summary>
        /// The entry's parent serves as its category by default, and that category picks the target
        /// media folder.
        /// </summary>
        protected virtual ContentReference GetCategoryReference(TEntry entry)
        {
            return entry.ParentLink;
        }

        protected virtual bool ShouldTryToDownload(IMediaDto mediaDto,
            TMedia existingMedia)
        {
            // The file is downloaded unless both identifiers are present and equal. This
            // comparison is case-sensitive, while the later one in TryTransformMediaItem ignores
            // case. For example, "abc" against "ABC" triggers a download, but the upload can still
            // be skipped.
            if (string.IsNullOrEmpty(mediaDto.ContentIdentifier) || string.IsNullOrEmpty(existingMedia?.ContentIdentifier))
            {
                return true;
            }

            return !string.Equals(mediaDto.ContentIdentifier, existingMedia.ContentIdentifier);
        }
    }
}
