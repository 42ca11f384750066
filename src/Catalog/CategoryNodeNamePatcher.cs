/*
 * Copies each source record's Name into the DisplayName of the category node it was transformed
 * into.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Common.Catalog;
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class CategoryNodeNamePatcher<TCategoryNodeDto, TCategory> : IPatcher<TCategoryNodeDto, CategoryToSave<TCategory>>
        where TCategoryNodeDto : ICategoryNodeDto
        where TCategory : NodeContent
    {
        public IEnumerable<TransformedItem<TCategoryNodeDto, CategoryToSave<TCategory>>> Patch(ImportContext context, IEnumerable<TransformedItem<TCategoryNodeDto, CategoryToSave<TCategory>>> transformedItems,
            IRuntimeProfilingItem profilingItem)
        {
            foreach (var transformedItem in transformedItems)
            {
                yield return profilingItem.MonitorStep(() =>
                {
                    // The node is changed in place and the same item is returned, so the new
                    // display name travels on with the node to the writer. The change happens only
                    // once the result is enumerated.
                    transformedItem.Target.Node.DisplayName = transformedItem.Source.Name;
                    return transformedItem;
                });
            }
        }
    }
}
