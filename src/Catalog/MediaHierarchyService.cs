/*
 * Maps the catalog's category tree onto a matching tree of content folders in the global assets
 * area, and can create the folders that are missing. Both trees are first built in memory as
 * MediaHierarchyNode trees from flat lists. The category tree is rooted at the catalog, and the
 * folder tree at the folder named with the code resolved for the channel's store id. The two trees
 * are then walked together, pairing children by route segment without regard to case. The public
 * methods store the language selector in a field that tree building and folder creation read, so
 * it must be set before any of them run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;
using EPiServer.Web;
using Mediachase.Commerce.Catalog;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Settings;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class MediaHierarchyService : IMediaHierarchyService
    {
        private readonly Connector.Catalog.ICatalogCodeResolver _catalogCodeResolver;
        private readonly ICategoryLoader<NodeContent> _categoryLoader;
        private readonly IChannelConfiguration _channelConfiguration;
        private readonly IContentFolderLoader<ContentFolder> _contentFolderLoader;
        private readonly IContentLoader _contentLoader;
        private readonly ReferenceConverter _referenceConverter;
        private readonly IContentRepository _contentRepository;

        /// <summary>
        /// Set by each mapping or synchronizing call and read by the private helpers; because it is
        /// instance state, concurrent calls on one instance overwrite each other's language.
        /// </summary>
        private ILanguageSelector _languageSelector;

        public MediaHierarchyService(
            ICategoryLoader<NodeContent> categoryLoader,
            Connector.Catalog.ICatalogCodeResolver catalogCodeResolver,
            IChannelConfiguration channelConfiguration,
            IContentFolderLoader<ContentFolder> contentFolderLoader,
            IContentLoader contentLoader,
            ReferenceConverter referenceConverter,
            IContentRepository contentRepository)
        {
            // Each dependency is required; a null argument throws ArgumentNullException naming
            // that parameter.
            _categoryLoader =
                categoryLoader ?? throw new ArgumentNullException(nameof(categoryLoader));
            _catalogCodeResolver =
                catalogCodeResolver ?? throw new ArgumentNullException(nameof(catalogCodeResolver));
            _channelConfiguration =
                channelConfiguration ?? throw new ArgumentNullException(nameof(channelConfiguration));
            _contentFolderLoader =
                contentFolderLoader ?? throw new ArgumentNullException(nameof(contentFolderLoader));
            _contentLoader =
                contentLoader ?? throw new ArgumentNullException(nameof(contentLoader));
            _referenceConverter =
                referenceConverter ?? throw new ArgumentNullException(nameof(referenceConverter));
            _contentRepository =
                contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
        }

        /// <summary>
        /// Read-only mapping: category branches whose folder does not exist yet are left out of the
        /// result, and nothing is created.
        /// </summary>
        public Dictionary<ContentReference, ContentReference> GetCategoryToContentFolderMapping(ILanguageSelector languageSelector)
        {
            _languageSelector =
                languageSelector ?? throw new ArgumentNullException(nameof(languageSelector));

            var categoryTree = GetCategoryTree();
            var contentFolderTree = GetContentFolderTree();
            var contentFolderParentLink = SiteDefinition.Current.GlobalAssetsRoot;

            return GetCategoryToContentFolder(categoryTree, contentFolderTree, contentFolderParentLink);
        }

        /// <summary>
        /// Runs the same walk as the mapping with synchronizing on, so every category without a
        /// matching folder gets one created and published; the resulting dictionary is discarded.
        /// </summary>
        public void SynchronizeMediaTree(ILanguageSelector languageSelector)
        {
            _languageSelector =
                languageSelector ?? throw new ArgumentNullException(nameof(languageSelector));

            var categoryTree = GetCategoryTree();
            var contentFolderTree = GetContentFolderTree();
            var contentFolderParentLink = SiteDefinition.Current.GlobalAssetsRoot;

            GetCategoryToContentFolder(categoryTree, contentFolderTree, contentFolderParentLink, true);
        }

        /// <summary>
        /// Does not touch the stored language selector: it uses the given one directly and falls
        /// back to the site's global assets root when no root content folder is found.
        /// </summary>
        public ContentReference GetContentFolderFallback(ILanguageSelector languageSelector)
        {
            var folder = _contentFolderLoader.GetRootContentFolder(languageSelector);
            return folder != null ? folder.ContentLink : SiteDefinition.Current.GlobalAssetsRoot;
        }

        /// <summary>
        /// Recursively pairs one category node with the folder node at the same place. For example,
        /// categories Catalog &gt; Shoes, Bags and folders Catalog &gt; shoes map Catalog and Shoes
        /// to their folders and drop Bags when reading; when synchronizing, a Bags folder is
        /// created under the Catalog folder.
        /// </summary>
        private Dictionary<ContentReference, ContentReference> GetCategoryToContentFolder(
            MediaHierarchyNode categoryTree,
            MediaHierarchyNode contentFolderTree,
            ContentReference contentFolderParent,
            bool shouldSynchronizeTrees = false)
        {
            ContentFolder newContentFolder = null;
            var categoryToContentFolder = new Dictionary<ContentReference, ContentReference>();

            // A missing folder, or one whose route segment differs, counts as unmatched; when only
            // reading, this whole subtree contributes nothing.
            if (contentFolderTree == null || !categoryTree.RouteSegment.Equals(contentFolderTree.RouteSegment, StringComparison.OrdinalIgnoreCase))
            {
                if (!shouldSynchronizeTrees)
                {
                    return categoryToContentFolder;
                }

                // The new folder goes under the folder chosen for the parent category, or under
                // the global assets root at the top.
                newContentFolder = CreateContentFolder(categoryTree, contentFolderParent);
            }

            categoryToContentFolder.Add(categoryTree.ContentLink, newContentFolder?.ContentLink ?? contentFolderTree.ContentLink);

            foreach (var child in categoryTree.Children)
            {
                // Children hang under the folder just created or the one that matched; with no
                // folder tree here, matchingFolder is null too, so every descendant is created
                // when synchronizing.
                var parent = newContentFolder?.ContentLink ?? contentFolderTree.ContentLink;
                var matchingFolder = contentFolderTree?.Children
                    ?.FirstOrDefault(x => x.RouteSegment.Equals(child.RouteSegment, StringComparison.OrdinalIgnoreCase));

                var childCategoryContentFolders =
                    GetCategoryToContentFolder(child, matchingFolder, parent, shouldSynchronizeTrees);

                // Dictionary.Add throws on a repeated key, so each category link must occur only
                // once in the tree.
                foreach (var categoryContentFolder in childCategoryContentFolders )
                {
                    categoryToContentFolder.Add(categoryContentFolder.Key, categoryContentFolder.Value);
                }
            }

            return categoryToContentFolder;
        }

        private ContentFolder CreateContentFolder(MediaHierarchyNode categoryTree, ContentReference assetParent)
        {
            // GetDefault builds an unsaved folder under the given parent in the stored language;
            // name and route segment are copied from the category so a later walk pairs it by
            // route segment.
            var contentFolder = _contentRepository.GetDefault<ContentFolder>(assetParent, _languageSelector.Language);

            contentFolder.Name = categoryTree.Name;
            contentFolder.RouteSegment = categoryTree.RouteSegment;

            // AccessLevel.NoAccess as the required level skips the current user's permission
            // check; the returned reference is written back so the caller can map to the folder
            // and parent children under it.
            contentFolder.ContentLink = _contentRepository.Save(contentFolder, SaveAction.Publish, AccessLevel.NoAccess);

            return contentFolder;
        }

        private MediaHierarchyNode GetCategoryTree()
        {
            // The catalog is the child of the commerce catalog root whose name equals the code
            // resolved from the store id; if none matches, a plain Exception stops the whole
            // operation.
            var catalogRoot = _referenceConverter.GetRootLink();
            var categories = _categoryLoader.LoadAll(_languageSelector, SortOrder.OrdinalSort);
            var catalogContent = _contentLoader.GetChildren<CatalogContent>(catalogRoot, _languageSelector.Language)
                .FirstOrDefault(x => x.Name.Equals(_catalogCodeResolver.ResolveCode(_channelConfiguration.StoreId)))
                ?? throw new Exception("Media hierarchy service failed, missing catalog " + _channelConfiguration.StoreId + ".");

            // Categories are loaded once as a flat list and arranged under the catalog by parent
            // link; categories not reachable from this catalog are left out.
            return new MediaHierarchyNode
            {
                Name = catalogContent.Name,
                RouteSegment = catalogContent.RouteSegment,
                ContentLink = catalogContent.ContentLink,
                Children = BuildCategoryTree(categories.ToList(), catalogContent.ContentLink)
            };
        }

        private List<MediaHierarchyNode> BuildCategoryTree(
            IReadOnlyCollection<NodeContent> nodes,
            ContentReference parentLink)
        {
            // Each level scans the whole list for nodes whose parent link matches, ignoring the
            // work id so version differences do not matter; recursion stops at nodes with no
            // children.
            return nodes.Where(x => x.ParentLink.CompareToIgnoreWorkID(parentLink)).Select(source => new MediaHierarchyNode
            {
                Name = source.Name,
                RouteSegment = source.RouteSegment,
                ContentLink = source.ContentLink,
                Children = BuildCategoryTree(nodes, source.ContentLink)
            }).ToList();
        }

        private MediaHierarchyNode GetContentFolderTree()
        {
            var contentFolders = _contentFolderLoader.LoadAll(_languageSelector, SortOrder.OrdinalSort).ToList();
            // The folder tree root is the first loaded folder named like the catalog code; with
            // none, null is returned and the walk treats the whole tree as unmatched.
            var rootContent = contentFolders.FirstOrDefault(x => x.Name.Equals(_catalogCodeResolver.ResolveCode(_channelConfiguration.StoreId)));

            return rootContent == null
                ? null
                : new MediaHierarchyNode
                {
                    Name = rootContent.Name,
                    RouteSegment = rootContent.RouteSegment,
                    ContentLink = rootContent.ContentLink,
                    Children = BuildContentFolderTree(contentFolders, rootContent.ContentLink)
                };
        }

        private List<MediaHierarchyNode> BuildContentFolderTree(
            IReadOnlyCollection<ContentFolder> contentFolders,
            ContentReference parentLink)
        {
            // Same parent-link grouping as the category tree, applied to folders.
            return contentFolders.Where(x => x.ParentLink.CompareToIgnoreWorkID(parentLink)).Select(source => new MediaHierarchyNode
            {
                Name = source.Name,
                RouteSegment = source.RouteSegment,
                ContentLink = source.ContentLink,
                Children = BuildContentFolderTree(contentFolders, source.ContentLink)
            }).ToList();
        }
    }
}
