/*
 * Assigns each product and its variations to categories. The primary category comes from the
 * source's CategoryId, and extra ones come from Categories. Each ID is resolved to a code and
 * looked up among the existing categories for the import language, and IDs without an existing
 * category are dropped. When the primary category exists, it becomes the parent of the product and
 * of every variation, and node-entry relations are built for all kept categories, with only the
 * primary one marked as primary. Items whose primary category is missing pass through untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
	/// <inheritdoc />
	public class ProductParentCategoryPatcher<TProductDto, TProduct, TVariation, TCategory> : IPatcher<TProductDto, ProductToSave<TProduct, TVariation>>
		where TProductDto : IProductDto
		where TProduct : ProductContent
		where TVariation : VariationContent
		where TCategory : NodeContent
	{
		private readonly IExistingCategoryLookup<TCategory> _existingCategoryLookup;
		private readonly ICategoryCodeResolver _categoryCodeResolver;

		public ProductParentCategoryPatcher(IExistingCategoryLookup<TCategory> existingCategoryLookup, ICategoryCodeResolver categoryCodeResolver)
		{
			_existingCategoryLookup = existingCategoryLookup ?? throw new ArgumentNullException(nameof(existingCategoryLookup));
			_categoryCodeResolver = categoryCodeResolver ?? throw new ArgumentNullException(nameof(categoryCodeResolver));
		}

		/// <inheritdoc />
		public IEnumerable<TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>>> Patch(ImportContext context, IEnumerable<TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>>> transformedItems, IRuntimeProfilingItem profilingItem)
		{
			// optimization
			Func<string, TCategory> getExistingOrNullCategory =
				x => _existingCategoryLookup.GetExistingOrNull(context.Language, _categoryCodeResolver.ResolveCode(x));

			// As an iterator, this null check fires only when enumeration starts, after the
			// delegate above has been created.
			if (transformedItems == null)
			{
				throw new ArgumentNullException(nameof(transformedItems));
			}

			foreach (var item in transformedItems)
			{
				yield return profilingItem.MonitorStep(() =>
				{
					var product = item.Target.Product;
					var variations = item.Target.Variations;

					var primaryCategory = _existingCategoryLookup.GetExistingOrNull(context.Language, _categoryCodeResolver.ResolveCode(item.Source.CategoryId));

					// A null Categories list is treated as empty, and IDs whose category does not
					// exist are filtered out before their links are taken.
					var categories = (item.Source.Categories ?? new List<string>())
						.Select(getExistingOrNullCategory)
						.Where(x => x != null)
						.Select(x => x.ContentLink)
						.ToList();

					// Without an existing primary category the item is returned unchanged: no
					// parent link is set and no relations are assigned.
					if (primaryCategory == null)
					{
						return item;
					}

					// The primary category is added if it is missing. The comparison ignores the
					// work ID, so a link to a different version of the same category still counts
					// as present.
					if (!categories.Any(x => x.CompareToIgnoreWorkID(primaryCategory.ContentLink)))
					{
						categories.Add(primaryCategory.ContentLink);
					}

					product.ParentLink = primaryCategory.ContentLink;
					// Relations are built from the product's current ContentLink, which is the
					// value it has at this point in the pipeline.
					item.Target.ProductCategoryRelations = CreateRelations(categories, product.ContentLink, primaryCategory);

					var variationCategoryRelations = new Dictionary<string, IReadOnlyCollection<NodeEntryRelation>>();

					foreach (var variation in variations)
					{
						variation.ParentLink = primaryCategory.ContentLink;
						// Each variation gets its own relation set, keyed by its code;
						// Dictionary.Add throws if two variations share a code.
						variationCategoryRelations.Add(variation.Code, CreateRelations(categories, variation.ContentLink, primaryCategory));
					}

					item.Target.VariationCategoryRelations = variationCategoryRelations;

					return item;
				});
			}
		}

		/// <summary>
		/// Workaround of UpdateRelations method
		/// </summary>
		protected IReadOnlyCollection<NodeEntryRelation> CreateRelations(List<ContentReference> categories, ContentReference entry, TCategory primaryCategory)
		{
			// Builds one relation per category link, with the entry as child. For example,
			// categories [A, B] with primary B give two relations, and only B's has IsPrimary set;
			// a category listed twice yields two relations.
			return categories.Select(category =>
			{
				var relation = new NodeEntryRelation();
				relation.Parent = category;
				relation.Child = entry;
				relation.IsPrimary = category.CompareToIgnoreWorkID(primaryCategory.ContentLink);
				return relation;
			}).ToArray();
		}
	}
}
