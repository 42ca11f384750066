/*
 * Sets the display name of each matching variation of an imported product from the incoming
 * variation record and its product record. Patch is an iterator, so no item is touched until the
 * caller enumerates the result. Each item is then handled inside its own profiling step.
 * Variations are matched by resolved code, ignoring case. Names are always formatted for the
 * default language, because Patch receives no language.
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
    public class VariationNamePatcher<TProductDto, TProduct, TVariation> : IPatcher<TProductDto, ProductToSave<TProduct, TVariation>>
        where TProductDto : IProductDto
        where TProduct : ProductContent
        where TVariation : VariationContent
    {
        private readonly IVariationCodeResolver _variationResolver;
        private readonly IVariationNameFormatter _variationNameFormatter;
        private readonly ILanguageInformation _languageInformation;

        public VariationNamePatcher(
            IVariationCodeResolver variationResolver,
            IVariationNameFormatter variationNameFormatter,
            ILanguageInformation languageInformation)
        {
            if (variationResolver == null)
            {
                throw new ArgumentNullException("variationResolver");
            }

            if (variationNameFormatter == null)
            {
                throw new ArgumentNullException("variationNameFormatter");
            }

            _variationResolver = variationResolver;
            _variationNameFormatter = variationNameFormatter;
            _languageInformation = languageInformation;
        }

        public IEnumerable<TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>>> Patch(
            ImportContext context,
            IEnumerable<TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>>> transformedItems,
            IRuntimeProfilingItem profilingItem)
        {
            // Because Patch is an iterator, this check runs on first enumeration, not when Patch
            // is called.
            if (transformedItems == null)
            {
                throw new ArgumentNullException("transformedItems");
            }

            foreach (var item in transformedItems)
            {
                // Items are patched and yielded one at a time, so an exception for one item
                // surfaces during enumeration after the earlier items were already returned.
                yield return profilingItem.MonitorStep(() =>
                {
                    // A new case-insensitive index is built for every item; two target variations
                    // whose codes differ only in case make ToDictionary throw.
                    var variations = item.Target.Variations.ToDictionary(variation => variation.Code, StringComparer.OrdinalIgnoreCase);
                    foreach (var variationDto in item.Source.Variations)
                    {
                        // Source records whose resolved code has no target variation are skipped,
                        // so extra records in the source are harmless.
                        var variation = variations.GetValueOrDefault(_variationResolver.ResolveCode(variationDto.RecordId));
                        if (variation == null)
                        {
                            continue;
                        }

                        // The formatter gets both the variation record and its product record, and
                        // the name is always formatted in the default language.
                        variation.DisplayName = _variationNameFormatter.FormatVariationName(variationDto, item.Source, _languageInformation.DefaultLanguage);
                    }

                    // The same item instance is returned, because its variations were changed in
                    // place.
                    return item;
                }, 1);
            }
        }
    }
}
