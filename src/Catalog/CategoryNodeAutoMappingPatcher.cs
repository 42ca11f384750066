/*
 * Applies the automatic property mapping to category nodes: each category DTO's properties are
 * copied onto the node held in its CategoryToSave target.
 */
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class CategoryNodeAutoMappingPatcher<TCategoryNodeDto, TCategory> : AutoMappingBasePatcher<TCategoryNodeDto, CategoryToSave<TCategory>>
        where TCategoryNodeDto : ICategoryNodeDto
        where TCategory : NodeContent
    {
        public CategoryNodeAutoMappingPatcher(IEnumerable<IPropertyValueConverter> propertyValueConverters)
          : base(propertyValueConverters)
        {
        }

        protected override void PatchItem(TransformedItem<TCategoryNodeDto, CategoryToSave<TCategory>> item, string language)
        {
            var properties = item.Source.Properties;

            // A DTO without a property list leaves the node untouched rather than failing.
            if (properties == null)
            {
                return;
            }

            // Uses the import language passed down from Patch, so language-specific values are
            // read for that language only.
            Map(properties, item.Target.Node, language);
        }
    }
}
