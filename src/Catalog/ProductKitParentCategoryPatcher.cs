/*
 * Links each transformed product kit to its catalog categories and sets its primary category. For
 * every item, the DTO's CategoryId is resolved to a code and looked up as an existing category in
 * the import language. If that category exists, it becomes the bundle's parent, and the target's
 * category relations are rebuilt from the DTO's other categories plus the primary one. Each item's
 * work runs inside a profiling step, and the whole pass is a lazy projection that runs only as the
 * caller enumerates it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using Prinerio.Storefront.Connector.Common.Catalog;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
	public class ProductKitParentCategoryPatcher<TProductKitDto, TProductKit, TCategory> :
		IPatcher<TProductKitDto, ProductKitToSave<TProductKit>>
		where TProductKitDto : IProductKitDto
		where TProductKit : BundleContent
		where TCategory : NodeContent
	{
		private readonly IExistingCategoryLookup<TCategory> _existingCategoryLookup;
		private readonly ICategoryCodeResolver _categoryCodeResolver;

		public ProductKitParentCategoryPatcher(IExistingCategoryLookup<TCategory> existingCategoryLookup, ICategoryCodeResolver categoryCodeResolver)
		{
			_existingCategoryLookup = existingCategoryLookup ?? throw new ArgumentNullException(nameof(existingCategoryLookup));
			_categoryCodeResolver = categoryCodeResolver ?? throw new ArgumentNullException(nameof(categoryCodeResolver));
		}

		public IEnumerable<TransformedItem<TProductKitDto, ProductKitToSave<TProductKit>>> Patch(ImportContext context, IEnumerable<TransformedItem<TProductKitDto, ProductKitToSave<TProductKit>>> transformedItems, IRuntimeProfilingItem profilingItem)
		{
			// Select is deferred, so no lookup or mutation happens until the returned sequence is
			// enumerated.
			return transformedItems.Select(item => profilingItem.MonitorStep(() =>
			{
				var productKit = item.Target.Bundle;
				var primaryCategoryCode = _categoryCodeResolver.ResolveCode(item.Source.CategoryId);
				var primaryCategory = _existingCategoryLookup.GetExistingOrNull(context.Language, primaryCategoryCode);
				// When the primary category is not found, the item is passed through untouched:
				// its ParentLink is unchanged and its CategoryRelations keep whatever they held
				// before.
				if (primaryCategory == null)
				{
					return item;
				}
				// A null Categories list counts as empty, and codes with no existing category are
				// dropped rather than failing the item.
				var categories = (item.Source.Categories ?? new List<string>()).Select(x =>
				{
					return _existingCategoryLookup.GetExistingOrNull(context.Language, _categoryCodeResolver.ResolveCode(x));
				}).Where(x => x != null).Select(x => x.ContentLink).ToList();
				// Matching ignores the work ID, so a primary category already listed under another
				// version is not added twice. For example, Categories [A, B] with primary C gives
				// relations A, B, C.
				if (!categories.Any(x => x.CompareToIgnoreWorkID(primaryCategory.ContentLink)))
				{
					categories.Add(primaryCategory.ContentLink);
				}
				productKit.ParentLink = primaryCategory.ContentLink;
				item.Target.CategoryRelations = CreateRelations(categories, productKit.ContentLink, primaryCategory);
				return item;
			}));
		}

		/// <summary>
		/// Builds one relation per category link, each pointing at the kit's content link as child.
		/// IsPrimary is set on every link that equals the primary category, ignoring work ID.
		/// </summary>
		protected IReadOnlyCollection<NodeEntryRelation> CreateRelations(List<ContentReference> categories, ContentReference productKit, TCategory primaryCategory)
		{
			return categories.Select(category => new NodeEntryRelation
			{
				Parent = category,
				Child = productKit,
				IsPrimary = category.CompareToIgnoreWorkID(primaryCategory.ContentLink)
			}).ToArray();
		}
	}
}
