/*
 * Turns category deletion records into references to categories that already exist in the catalog,
 * so the deletion writer receives only content that can actually be removed. Each record's
 * RecordId is resolved to a category code, and that code is looked up in the import's language.
 * Records with no match are dropped rather than passed on.
 */
using System;
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Epi.Extensions;
using EPiServer.Commerce.Catalog.ContentTypes;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using EPiServer.Core;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class CategoryNodeDeletionTransformer<TCategoryNodeDeletionDto, TCategory> : ITransformer<TCategoryNodeDeletionDto, ContentReference>
        where TCategoryNodeDeletionDto : ICategoryNodeDeletionDto
        where TCategory : NodeContent
    {
        private readonly ICategoryCodeResolver _categoryCodeResolver;
        private readonly IExistingCategoryLookup<TCategory> _existingContentLookup;

        public CategoryNodeDeletionTransformer(ICategoryCodeResolver categoryCodeResolver, IExistingCategoryLookup<TCategory> existingContentLookup)
        {
            _categoryCodeResolver = categoryCodeResolver ?? throw new ArgumentNullException(nameof(categoryCodeResolver));
            _existingContentLookup = existingContentLookup ?? throw new ArgumentNullException(nameof(existingContentLookup));
        }

        /// <summary>
        /// This runs lazily through yield, so the null check on items and every lookup happen only
        /// while the result is enumerated, not when Transform is called.
        /// </summary>
        public IEnumerable<TransformedItem<TCategoryNodeDeletionDto, ContentReference>> Transform(ImportContext context, IEnumerable<TCategoryNodeDeletionDto> items, IRuntimeProfilingItem profilingItem)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            foreach (var categoryNodeDeletionDto in items)
            {
                var item = profilingItem.MonitorStep(() =>
                {
                    // The code returned by the resolver, not the raw RecordId, is the key passed
                    // to the existing-category lookup.
                    var existingCategory = _existingContentLookup.GetExistingOrNull(context.Language, _categoryCodeResolver.ResolveCode(categoryNodeDeletionDto.RecordId));

                    if (existingCategory == null)
                    {
                        // A null result marks a record whose category isn't found. It is filtered
                        // out below, so a category that is already missing is skipped rather than
                        // treated as an error.
                        return null;
                    }

                    return TransformedItem.Create(categoryNodeDeletionDto, existingCategory.ContentLink);

                });

                if (item == null)
                {
                    continue;
                }

                yield return item;
            }
        }
    }
}
