/*
 * Converts each flat category tree set into a list of categories to save, ordered parent before
 * child. Nodes are grouped by ParentCategory and walked depth-first from the empty-string root
 * key. Each node is converted by the base class's TransformCategory in the context language.
 * Initialize runs once per enumeration, before any set is processed. The profiling item is kept in
 * a field so the recursive helper can reach it, which ties it to the current enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Settings;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class CategoryTreeTransformer<TCategoryTreeDto, TCategory> : 
        CategoryBaseTransformer<ICategoryNodeDto, TCategory>,
        ITransformer<TCategoryTreeDto, IReadOnlyCollection<CategoryToSave<TCategory>>>
        where TCategoryTreeDto : ICategoryTreeDto
        where TCategory : NodeContent, new()
    {
        /// <summary>
        /// Assigned at the start of Transform and read by TransformChildren.
        /// </summary>
        private IRuntimeProfilingItem _profilingItem;

        public CategoryTreeTransformer(
            ReferenceConverter referenceConverter,
            IContentRepository contentRepository,
            IExistingCategoryLookup<TCategory> existingContentLookup,
            ICategoryCodeResolver categoryCodeResolver,
            LanguageSelectorFactory languageSelectorFactory,
            IChannelConfiguration channelConfiguration,
            ICatalogCodeResolver catalogCodeResolver,
            ILanguageInformation languageInformation)
            : base(
                referenceConverter,
                contentRepository,
                existingContentLookup,
                categoryCodeResolver,
                languageSelectorFactory,
                channelConfiguration,
                catalogCodeResolver,
                languageInformation)
        {
        }

        public IEnumerable<TransformedItem<TCategoryTreeDto, IReadOnlyCollection<CategoryToSave<TCategory>>>> Transform(
            ImportContext context,
            IEnumerable<TCategoryTreeDto> items,
            IRuntimeProfilingItem profilingItem)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            _profilingItem = profilingItem;

            _profilingItem.Monitor(() => Initialize(context.Language));

            foreach (TCategoryTreeDto set in items)
            {
                // Null and empty ParentCategory both map to "", so either marks a top-level node.
                // A node whose parent RecordId is absent from the set is never reached. For
                // example, A (no parent), B (parent A) and D (parent X) give [A, B], and D is
                // dropped.
                ILookup<string, ICategoryNodeDto> categoriesByParent = set.Categories.ToLookup(x => x.ParentCategory ?? string.Empty);
                // The whole list is built eagerly before the item is yielded.
                yield return TransformedItem.Create(set, TransformChildren(context.Language, categoriesByParent, string.Empty));
            }
        }
        
        /// <summary>
        /// Returns a pre-order list of the subtree under parent: each node, then all of its
        /// descendants, then its next sibling. Recursion depth equals tree depth.
        /// </summary>
        private IReadOnlyCollection<CategoryToSave<TCategory>> TransformChildren(
            string language,
            ILookup<string, ICategoryNodeDto> categoriesByParent,
            string parent)
        {
            var all = new List<CategoryToSave<TCategory>>();

            foreach (ICategoryNodeDto category in categoriesByParent[parent])
            {
                // A node is added before its descendants, so the writer can always resolve a
                // parent's saved link before it handles the child.
                _profilingItem.Monitor(() => all.Add(TransformCategory(language, category)));

                IReadOnlyCollection<CategoryToSave<TCategory>> subCategories =
                    TransformChildren(language, categoriesByParent, category.RecordId);

                _profilingItem.MonitorStep(() => all.AddRange(subCategories));
            }

            return all;
        }
    }
}
