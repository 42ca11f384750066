/*
 * Copies the properties of each source category onto the node built for it, matching the two by
 * record id, through the base class's Map in the given language.
 */
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Epi.Extensions;
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class CategoryTreeAutoMappingPatcher<TCategoryTreeDto, TCategory> : AutoMappingBasePatcher<TCategoryTreeDto, IReadOnlyCollection<CategoryToSave<TCategory>>>
        where TCategoryTreeDto : ICategoryTreeDto
        where TCategory : NodeContent
    {
        public CategoryTreeAutoMappingPatcher(IEnumerable<IPropertyValueConverter> propertyValueConverters) : base(propertyValueConverters)
        { }

        protected override void PatchItem(TransformedItem<TCategoryTreeDto, IReadOnlyCollection<CategoryToSave<TCategory>>> item, string language)
        {
            foreach (var target in item.Target)
            {
                // Every source category with a matching RecordId is mapped, so duplicates in the
                // source are applied one after another onto the same node. Each target scans the
                // whole source list.
                foreach (var category in item.Source.Categories.Where(x => x.RecordId == target.RecordId.ToString()))
                {
                    var properties = category.Properties;
                    // A category without a property collection leaves its node untouched.
                    if (properties != null)
                    {
                        Map(properties, target.Node, language);
                    }
                }
            }
        }
    }
}
