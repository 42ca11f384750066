/*
 * Copies property values from each incoming variation record onto the matching variation content
 * of a product being saved, for one language at a time. Target variations are indexed by code, and
 * the resolver turns each source record's id into a code to find its match. The base class Map
 * call then does the property conversion through the converters given to the constructor. Records
 * with no matching target variation or with no properties are skipped.
 */
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Common.Catalog;
using EPiServer.Commerce.Catalog.ContentTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Extensions;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class VariationAutoMappingPatcher<TProductDto, TProduct, TVariation> : AutoMappingBasePatcher<TProductDto, ProductToSave<TProduct, TVariation>>
        where TProductDto : IProductDto
        where TProduct : ProductContent
        where TVariation : VariationContent
    {
        private readonly IVariationCodeResolver _variationCodeResolver;

        public VariationAutoMappingPatcher(
            IVariationCodeResolver variationCodeResolver,
            IEnumerable<IPropertyValueConverter> propertyValueConverters) : base(propertyValueConverters)
        {
            _variationCodeResolver = variationCodeResolver ?? throw new ArgumentNullException("variationCodeResolver");
        }

        protected override void PatchItem(TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>> item, string language)
        {
            // Codes are matched case-insensitively, so "ABC-1" and "abc-1" hit the same variation;
            // ToDictionary throws if two target variations share a code under that comparison.
            var variations = item.Target.Variations.ToDictionary(v => v.Code, StringComparer.OrdinalIgnoreCase);
            foreach (var v in item.Source.Variations)
            {
                // The record id is never compared directly, only the code the resolver derives
                // from it.
                var variation = variations.GetValueOrDefault(_variationCodeResolver.ResolveCode(v.RecordId));
                if (variation == null)
                {
                    continue;
                }

                var properties = v.Properties;
                if (properties == null)
                {
                    continue;
                }

                // Only properties of a matched variation are mapped, and the language passed in
                // decides which language version receives them.
                Map(properties, variation, language);
            }
        }
    }
}
