/*
 * Applies media deletions chunk by chunk. Each targeted asset is removed from its parent entry's
 * media collection, each changed parent is published, and then each removed asset's content is
 * deleted once. The items passed in are returned unchanged, and the work runs lazily as the result
 * is enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer.DataAccess;
using EPiServer.Core;
using EPiServer.Security;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Settings;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class MediaDeletionWriter<TEntryMediaDto, TEntry> : IWriter<TEntryMediaDto, MediaToDelete<TEntry>>
        where TEntryMediaDto : IMediaDeletionDto
        where TEntry : CatalogContentBase, IAssetContainer
    {
        private readonly IContentRepository _contentRepository;
        private readonly IPipelineSettings _pipelineSettings; 
        private IRuntimeProfilingItem _profilingItem;

        public MediaDeletionWriter(
            IContentRepository contentRepository,
            IPipelineSettings pipelineSettings)
        {
            _contentRepository = contentRepository;
            _pipelineSettings = pipelineSettings;
        }
        /// <summary>
        /// Only a derived class can supply a value, by overriding. Zero or less means the
        /// pipeline's paging size is used.
        /// </summary>
        protected virtual int PagingSize { get; private set; }

        public IEnumerable<TransformedItem<TEntryMediaDto, MediaToDelete<TEntry>>> Write(
            ImportContext context,
            IEnumerable<TransformedItem<TEntryMediaDto, MediaToDelete<TEntry>>> transformedItems,
            IRuntimeProfilingItem profilingItem)
        {
            _profilingItem = profilingItem;

            var pagingSize = PagingSize > 0 ? PagingSize : _pipelineSettings.PagingSize;

            // Each chunk is materialised to a list because WriteChunk enumerates it twice: once
            // for grouping and once when returning it.
            return transformedItems.ToChunks(pagingSize).SelectMany(x => WriteChunk(x.ToList()));
        }

        private IEnumerable<TransformedItem<TEntryMediaDto, MediaToDelete<TEntry>>> WriteChunk(IList<TransformedItem<TEntryMediaDto, MediaToDelete<TEntry>>> transformedItems)
        {
            // Store parent and set of assets to be removed 
            var items = new List<TEntry>();
            // A set, so an asset requested twice is deleted only once.
            var assetsToDelete = new HashSet<ContentReference>();

            // Grouping by the parent's content link lets each parent be edited and saved once,
            // however many of its assets are removed.
            foreach (var grouping in transformedItems.GroupBy(item => item.Target.Parent.ContentLink))
            {
                var groupingItem = grouping.FirstOrDefault();
                var parent = groupingItem == null ? default(TEntry) : groupingItem.Target.Parent;

                if (parent != null)
                {
                    foreach (var item in grouping)
                    {
                        // First throws if the parent has no media with this link; the comparison
                        // ignores the work ID.
                        var asset = parent.CommerceMediaCollection.First(media => media.AssetLink.CompareToIgnoreWorkID(item.Target.AssetLink));
                        parent.CommerceMediaCollection.Remove(asset);

                        assetsToDelete.Add(asset.AssetLink);
                    }

                    items.Add(parent);
                }
            }

            // Parents are published before any deletion, so the saved entries no longer list the
            // assets being deleted.
            foreach (var parent in items)
            {
                _profilingItem.Monitor(() =>
                {
                    Save(parent);
                });
            }

            foreach (var assetLink in assetsToDelete)
            {
                _profilingItem.MonitorStep(() =>
                {
                    Delete(assetLink);
                }, affectedRows: 1);
            }

            return transformedItems;
        }

        protected virtual void Save(TEntry parent)
        {
            // AccessLevel.NoAccess requires no access rights for the save.
            _contentRepository.Save(parent, SaveAction.Publish, AccessLevel.NoAccess);
        }

        protected virtual void Delete(ContentReference assetLink)
        {
            _contentRepository.Delete(assetLink, false, AccessLevel.NoAccess);
        }
    }
}
