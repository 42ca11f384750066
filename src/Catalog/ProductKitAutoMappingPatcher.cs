/*
 * Copies the free-form properties of a product-kit record onto the bundle being saved, using the
 * base patcher's mapping for the item's language.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class ProductKitAutoMappingPatcher<TProductKitDto, TProductKit> : AutoMappingBasePatcher<TProductKitDto, ProductKitToSave<TProductKit>>
        where TProductKitDto : IProductKitDto
        where TProductKit : BundleContent
    {
        public ProductKitAutoMappingPatcher(IEnumerable<IPropertyValueConverter> propertyValueConverters) : base(propertyValueConverters)
        {
        }

        protected override void PatchItem(TransformedItem<TProductKitDto, ProductKitToSave<TProductKit>> item, string language)
        {
            // A record with no property collection leaves the bundle unchanged.
            var properties = item.Source.Properties;
            if (properties == null)
            {
                return;
            }

            Map(properties, item.Target.Bundle, language);
        }
    }
}
