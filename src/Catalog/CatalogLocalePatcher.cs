/*
 * Sets catalog-wide defaults on each transformed catalog before it is written: a fixed currency
 * code and weight base, the configured default language, and a catalog language list matched to
 * the configured languages. Patch is lazy and edits each target in place inside a profiling step,
 * then yields the same item.
 */
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Epi.Catalog;
using Prinerio.Storefront.Connector.Extensions;
using EPiServer.Commerce.Catalog.ContentTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class CatalogLocalePatcher<TStoreDto, TCatalogContent> : IPatcher<TStoreDto, TCatalogContent>
        where TStoreDto : IStoreDto
        where TCatalogContent : CatalogContent
    {
        private readonly ILanguageInformation _languageInformation;

        public CatalogLocalePatcher(ILanguageInformation languageInformation)
        {
            if (languageInformation == null)
            {
                throw new ArgumentNullException(nameof(languageInformation));
            }

            _languageInformation = languageInformation;
        }

        public IEnumerable<TransformedItem<TStoreDto, TCatalogContent>> Patch(ImportContext context, IEnumerable<TransformedItem<TStoreDto, TCatalogContent>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            foreach (var transformedItem in transformedItems)
            {
                yield return profilingItem.MonitorStep(
                    () =>
                    {
                        // These fixed values are written on every run, replacing whatever the
                        // catalog held.
                        transformedItem.Target.DefaultCurrency = "SEK";
                        transformedItem.Target.DefaultLanguage = _languageInformation.DefaultLanguage;
                        transformedItem.Target.WeightBase = "kgs";
                        SetLanguages(transformedItem.Target, _languageInformation.Languages);

                        return transformedItem;
                    });
            }
        }

        /// <summary>
        /// Compares languages case-insensitively and keeps existing entries that still match. For
        /// example, existing [en, de] and configured [EN, sv] become [en, sv]: de is removed, en
        /// stays in its original casing and sv is appended.
        /// </summary>
        private static void SetLanguages(TCatalogContent catalog, IReadOnlyCollection<string> languages)
        {
            var newLanguages = languages.ToHashSet(StringComparer.OrdinalIgnoreCase);
            var existingLanguages = catalog.CatalogLanguages.ToHashSet(StringComparer.OrdinalIgnoreCase);
            var languagesToAdd = languages.Where(l => !existingLanguages.Contains(l));

            // Loop from the end to remove unnecessery languages
            for (var i = catalog.CatalogLanguages.Count - 1; i >= 0; i--)
            {
                // Walking backwards means RemoveAt only shifts entries that have already been
                // checked.
                var language = catalog.CatalogLanguages[i];
                if (!newLanguages.Contains(language))
                {
                    catalog.CatalogLanguages.RemoveAt(i);
                }
            }

            // Additions keep the order of the configured list and are appended after the entries
            // that survived.
            foreach (var language in languagesToAdd)
            {
                catalog.CatalogLanguages.Add(language);
            }
        }
    }
}
