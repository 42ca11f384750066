/*
 * Turns one staged store into the catalog content to save, matching existing catalogs by the
 * store's resolved code used as the catalog name.
 */
using Prinerio.Storefront.Connector.Common.Catalog;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public partial class CatalogTransformer<TStoreDto, TCatalogContent>
    {
        private TransformedItem<TStoreDto, TCatalogContent> TransformItem(Dictionary<string, TCatalogContent> catalogsByName, TStoreDto store, ContentReference rootLink)
        {
            var name = _catalogCodeResolver.ResolveCode(store.StoreId);

            TCatalogContent catalog;
            // A catalog found by name is edited through a writable clone, because EPiServer hands
            // out read-only instances. Otherwise a new one is created under rootLink; with
            // CodeResolver, store "S1" gives catalog "S1".
            if (catalogsByName.TryGetValue(name, out var existing))
            {
                catalog = (TCatalogContent)existing.CreateWritableClone();
            }
            else
            {
                catalog = _contentRepository.GetDefault<TCatalogContent>(rootLink, _languageSelector.Language);
                catalog.Name = name;
            }

            return TransformedItem.Create(store, catalog);
        }
    }
}
