/*
 * Loads the store's content folders from the current site's global assets root. The root folder is
 * the first child of that root whose Name equals the catalog code resolved for the channel's
 * StoreId. LoadAll returns that folder followed by whatever the inherited GetChildren yields for
 * it in the requested sort order. When no folder matches, LoadAll returns an empty list instead of
 * failing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Settings;
using EPiServer;
using EPiServer.Core;
using EPiServer.Web;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class ContentFolderLoader<TContentFolder> : BaseContentLoader<TContentFolder>, IContentFolderLoader<TContentFolder>
        where TContentFolder : ContentFolder
    {
        private readonly IContentLoader _contentLoader;
        private readonly IChannelConfiguration _channelConfiguration;
        private readonly ICatalogCodeResolver _catalogCodeResolver;

        public ContentFolderLoader(
            IContentLoader contentLoader,
            IChannelConfiguration channelConfiguration,
            ICatalogCodeResolver catalogCodeResolver)
            : base(contentLoader)
        {
            _contentLoader = contentLoader ?? throw new ArgumentNullException(nameof(contentLoader));
            _channelConfiguration = channelConfiguration ?? throw new ArgumentNullException(nameof(channelConfiguration));
            _catalogCodeResolver = catalogCodeResolver ?? throw new ArgumentNullException(nameof(catalogCodeResolver));
        }

        public IEnumerable<TContentFolder> LoadAll(ILanguageSelector languageSelector, SortOrder sortOrder)
        {
            // Null means no folder carries the catalog code for this store.
            TContentFolder parentContentFolder = GetRootContentFolder(languageSelector);

            if (parentContentFolder == null)
            {
                return new List<TContentFolder>();
            }

            // The root folder is placed first, ahead of the folders from GetChildren.
            var listOfContentFolders = new List<TContentFolder> { parentContentFolder };
            listOfContentFolders.AddRange(GetChildren(parentContentFolder.ContentLink, languageSelector, sortOrder));

            return listOfContentFolders;
        }

        public TContentFolder GetRootContentFolder(ILanguageSelector languageSelector)
        {
            // Depends on SiteDefinition.Current, so the result follows whichever site is current
            // for the calling context.
            ContentReference globalAssetsRoot = SiteDefinition.Current.GlobalAssetsRoot;

            // Name comparison is ordinal and case-sensitive, and the first matching folder wins.
            return _contentLoader.GetChildren<TContentFolder>(globalAssetsRoot, languageSelector.Language)
                .FirstOrDefault(x => x.Name.Equals(_catalogCodeResolver.ResolveCode(_channelConfiguration.StoreId)));
        }
    }
}
