/*
 * Builds the product to save, together with its variations, for one staged product, reusing the
 * existing product that has the same resolved code.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Extensions;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public partial class ProductTransformer<TProductDto, TProduct, TVariation>
    {
        private TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>> TransformProduct(TProductDto product, Dictionary<string, TProduct> existingProducts, ImportContext context)
        {
            var code = _productResolver.ResolveCode(product.ProductId);

            var target = existingProducts.GetValueOrDefault(code);
            // A loaded product is read-only, so edits go to a writable clone. A new product is
            // created under the catalog in the selector's language and takes the resolved code.
            if (target != null)
            {
                target = (TProduct)target.CreateWritableClone();
            }
            else
            {
                target = _contentRepository.GetDefault<TProduct>(_catalog.ContentLink, _languageSelector.Language);
                target.Code = code;
            }

            // Other languages only fill an empty name. For example, product "Shirt" imported first
            // in the default language and then in another keeps "Shirt" after both imports.
            if (string.IsNullOrEmpty(target.Name) || context.Language.Equals(_languageInformation.DefaultLanguage))
            {
                target.Name = product.ProductName;
            }

            // The variations are built for the same import context and saved with the product.
            var variations = GetVariations(product, product.Variations, context);

            return TransformedItem.Create(product, new ProductToSave<TProduct, TVariation>(target, variations));
        }
    }
}
