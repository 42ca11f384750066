/*
 * Turns a staged deletion into entities to delete, in one of two ways. By product code it yields
 * that product with no variation. By variation code it yields the variation plus the products that
 * a prepared map ties to it. Both return null when the resolved code matches nothing that was
 * loaded, so unknown codes delete nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Extensions;
using EPiServer.Core;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public partial class ProductDeletionTransformer<TProductDeletionDto, TProduct, TVariant>
    {
        private TransformedItem<TProductDeletionDto, EntityToDelete<TProduct, TVariant>> GetTransformedItemForProduct(TProductDeletionDto deletion, Dictionary<string, TProduct> productsByCode)
        {
            var product = productsByCode.GetValueOrDefault(_productCodeResolver.ResolveCode(deletion.Code));

            // A product deletion never names a variation, so the second argument is null.
            return product == null ? null : TransformedItem.Create(deletion, new EntityToDelete<TProduct, TVariant>(new[] { product }, null));
        }

        private TransformedItem<TProductDeletionDto, EntityToDelete<TProduct, TVariant>> GetTransformedItemForVariation(TProductDeletionDto deletion,
            Dictionary<string, TVariant> variationsByCode,
            Dictionary<ContentReference, List<ContentReference>> productsToDeleteBasedOnVariations,
            Dictionary<string, TProduct> productsByCode)
        {
            var variation = variationsByCode.GetValueOrDefault(_variationCodeResolver.ResolveCode(deletion.Code));
            if (variation == null)
            {
                return null;
            }

            // Links are compared ignoring the work id, so a key taken from one version of the
            // variation still matches its ContentLink. Only products present in productsByCode are
            // kept. The array can be empty, and the item then carries the variation alone.
            var productLinks = productsToDeleteBasedOnVariations
                .Where(x => x.Key.CompareToIgnoreWorkID(variation.ContentLink))
                .SelectMany(x => x.Value)
                .ToArray();
            var products = productsByCode.Values
                .Where(product => productLinks.Any(link => link.CompareToIgnoreWorkID(product.ContentLink)))
                .ToArray();

            return TransformedItem.Create(deletion, new EntityToDelete<TProduct, TVariant>(products, variation));
        }
    }
}
