/*
 * Turns media-deletion requests into pairs of a catalog entry and one of its media items to
 * remove. Transform stores a language selector and the profiling item in fields, then splits the
 * requests into chunks. For each chunk, parent codes are resolved to entries and the entries'
 * media are loaded in one batch. A MediaToDelete is emitted for every media item whose SourceUrl
 * equals a requested URL. Subclasses supply ResolveParentCode. Chunks are processed lazily as the
 * result is enumerated, so the fields set in Transform are read later, during enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Epi.Extensions;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Settings;
using EPiServer.Commerce.SpecializedProperties;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public abstract class MediaDeletionTransformer<TMediaDeletion, TEntry, TMedia>
        : ITransformer<TMediaDeletion, MediaToDelete<TEntry>>
        where TMediaDeletion : IMediaDeletionDto
        where TEntry : CatalogContentBase, IAssetContainer
        where TMedia : MediaData, IMediaItem
    {
        private readonly IContentRepository _contentRepository;
        private readonly LanguageSelectorFactory _languageSelectorFactory;
        private readonly ReferenceConverter _referenceConverter;
        private readonly IPipelineSettings _pipelineSettings;

        /// <summary>
        /// Set by Transform and read by every chunk when loading entries and media, so both loads
        /// use the import's language.
        /// </summary>
        private ILanguageSelector _languageSelector;
        private IRuntimeProfilingItem _profilingItem;

        protected MediaDeletionTransformer(
            IContentRepository contentRepository,
            LanguageSelectorFactory languageSelectorFactory,
            ReferenceConverter referenceConverter,
            IPipelineSettings pipelineSettings)
        {
            _contentRepository = contentRepository;
            _languageSelectorFactory = languageSelectorFactory;
            _referenceConverter = referenceConverter;
            _pipelineSettings = pipelineSettings;
        }

        public IEnumerable<TransformedItem<TMediaDeletion, MediaToDelete<TEntry>>> Transform(
            ImportContext context,
            IEnumerable<TMediaDeletion> items,
            IRuntimeProfilingItem profilingItem)
        {
            // Preload dependencies because EpiserverProfiler does not support capturing timings in async methods.
            profilingItem.Monitor(() =>
            {
                _languageSelector = _languageSelectorFactory.Create(context.Language);
                _profilingItem = profilingItem;
            });

            // SelectMany is deferred, so no lookups happen until the caller enumerates, one chunk
            // at a time; for example, 250 requests with a paging size of 100 give chunks of 100,
            // 100 and 50.
            return items.ToChunks(_pipelineSettings.PagingSize).SelectMany(TransformChunk);
        }

        private IEnumerable<TransformedItem<TMediaDeletion, MediaToDelete<TEntry>>> TransformChunk(
            IEnumerable<TMediaDeletion> items)
        {
            var entries = _profilingItem.Monitor(() => GetEntries(items));

            var entriesToMediaItems = _profilingItem.Monitor(() => EntriesToMediaItems(entries));

            // Keyed by URL so Contains is a key test, and duplicate URLs collapse into one key.
            // The URLs come from the whole chunk, so a media item matches whichever request in the
            // chunk named its URL.
            var urlsToRemove = items.ToLookup(deletion => deletion.Url);

            foreach (var entryToMediaItems in entriesToMediaItems)
            {
                var mediaToRemove = entryToMediaItems.Value.Where(x => urlsToRemove.Contains(x.SourceUrl));

                foreach (var media in mediaToRemove)
                {
                    yield return _profilingItem.MonitorStep(() =>
                    {
                        var mediaToDelete = new MediaToDelete<TEntry>(media, entryToMediaItems.Key);
                        return new TransformedItem<TMediaDeletion, MediaToDelete<TEntry>>(mediaToDelete);
                    });
                }
            }
        }

        /// <summary>
        /// Supplies the code that GetEntries resolves to the content link of the request's parent
        /// entry.
        /// </summary>
        protected abstract string ResolveParentCode(TMediaDeletion mediaDeletion);

        private IEnumerable<TEntry> GetEntries(IEnumerable<TMediaDeletion> items)
        {
            // Codes with no match give an empty reference and are dropped. Distinct loads each
            // entry once even when several requests name it; for example, requests for A, A and B
            // load two entries.
            var contentLinks = _referenceConverter
                .GetContentLinks(items.Select(ResolveParentCode))
                .Select(x => x.Value)
                .Where(x => !x.IsEmpty())
                .Distinct();

            // OfType keeps only content of type TEntry, so content of any other type is skipped.
            return _contentRepository.GetItems(contentLinks, _languageSelector.Language).OfType<TEntry>();
        }

        private Dictionary<TEntry, List<TMedia>> EntriesToMediaItems(IEnumerable<TEntry> entries)
        {
            // Maps each entry to the content links of its media items
            var entriesWithContentReference = entries
                .ToDictionary(
                    entry => entry,
                    entry => entry.CommerceMediaCollection.Select(x => x.AssetLink));

            // This will be a copy of the dictionary above, it will then be updated to have the media instead of com links as values
            var entryToMediaItems = entriesWithContentReference
                .ToDictionary(x => x.Key, x => new List<TMedia>());

            // One batched load covers the distinct asset links of all entries in the chunk, and
            // content that is not TMedia is dropped.
            var media =
                _contentRepository
                    .GetItems(entriesWithContentReference.SelectMany(x => x.Value).Distinct(), _languageSelector.Language)
                    .OfType<TMedia>();

            foreach (var item in media)
            {
                // A media item linked from several entries is added to the list of each of them.
                foreach (var entryContentReference in entriesWithContentReference.Where(x => x.Value.Contains(item.ContentLink)))
                {
                    // Compares ContentLink while ignoring the work ID, so the entry's version does
                    // not affect the match.
                    var entryToMediaItem = entryToMediaItems.FirstOrDefault(x => x.Key.ContentLink.CompareToIgnoreWorkID(entryContentReference.Key.ContentLink));

                    entryToMediaItem.Value.Add(item);
                }
            }

            return entryToMediaItems;
        }
    }
}
