using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    /// <summary>
    /// Copies the Color, Size, Style and Configuration values from each source variation onto the
    /// matching target variation.
    /// </summary>
    public class VariationDimensionPatcher<TProductDto, TProduct, TVariation> : IPatcher<TProductDto, ProductToSave<TProduct, TVariation>>
        where TProductDto : IProductDto
        where TProduct : ProductContent
        where TVariation : VariationContent
    {
        private readonly IVariationCodeResolver _variationCodeResolver;
        /// <summary>
        /// Keys are content property names; a key is only written when the variation's content type
        /// defines that property.
        /// </summary>
        private readonly IDictionary<string, Func<IVariationDto, string>> _properties = new Dictionary<string, Func<IVariationDto, string>>
        {
            {"Color", v => v.Color},
            {"Size", v => v.Size},
            {"Style", v => v.Style},
            {"Configuration", v => v.Configuration}
        };
        public VariationDimensionPatcher(IVariationCodeResolver variationCodeResolver)
        {
            if (variationCodeResolver == null)
            {
                throw new ArgumentNullException("variationCodeResolver");
            }
            _variationCodeResolver = variationCodeResolver;
        }

        public IEnumerable<TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>>> Patch(ImportContext context,
            IEnumerable<TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            if (transformedItems == null)
            {
                throw new ArgumentNullException("transformedItems");
            }

            // Lazy iterator: each item is patched only when the caller enumerates it.
            foreach (var item in transformedItems)
            {
                yield return profilingItem.MonitorStep(() =>
                {
                    PatchItem(item);
                    return item;
                }, 1);
            }
        }

        private void PatchItem(TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>> item)
        {
            // Codes are matched case-insensitively; two target variations whose codes differ only
            // by case make ToDictionary throw.
            var targetVariationsDictionary = item.Target.Variations.ToDictionary(x => x.Code, StringComparer.OrdinalIgnoreCase);
            foreach (var variation in item.Source.Variations)
            {
                // Source variations whose resolved code has no target variation are skipped
                // silently.
                var targetVariation = targetVariationsDictionary.GetValueOrDefault(_variationCodeResolver.ResolveCode(variation.RecordId));
                if (targetVariation != null)
                {
                    PatchVariation(targetVariation, variation);
                }
            }
        }

        private void PatchVariation(TVariation targetVariation, IVariationDto variation)
        {
            foreach (var property in _properties)
            {
                // Properties the content type does not define are skipped, since setting them
                // would fail.
                if (targetVariation.Property[property.Key] != null)
                {
                    targetVariation.SetValue(property.Key, property.Value(variation));
                }
            }
        }
    }
}
