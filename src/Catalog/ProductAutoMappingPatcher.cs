/*
 * Copies the property values of the source DTO onto the product content of each transformed item
 * for a given language, using the base class's Map and the injected property value converters.
 * Only the product is patched; the item's variations are left as they are.
 */
using System.Collections.Generic;

using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;

using Prinerio.Storefront.Connector.Common.Catalog;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class ProductAutoMappingPatcher<TProductDto, TProduct, TVariation>
        : AutoMappingBasePatcher<TProductDto, ProductToSave<TProduct, TVariation>>

        where TProductDto : IProductDto
        where TProduct : ProductContent
        where TVariation : VariationContent
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductAutoMappingPatcher{TProductDto,TProduct,TVariation}"/> class.
        /// </summary>
        /// <param name="propertyValueConverters">Property value converters.</param>
        public ProductAutoMappingPatcher(IEnumerable<IPropertyValueConverter> propertyValueConverters)
            : base(propertyValueConverters)
        {
        }

        /// <summary>
        /// Patch item.
        /// </summary>
        /// <param name="item">Transformed item.</param>
        /// <param name="language">Language.</param>
        protected override void PatchItem(TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>> item, string language)
        {
            var properties = item.Source.Properties;

            // A DTO without a property collection leaves the product untouched instead of failing.
            if (properties == null)
            {
                return;
            }

            Map(properties, item.Target.Product, language);
        }
    }
}
