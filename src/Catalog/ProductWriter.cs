/*
 * Publishes a product and its variations to the commerce catalog. It also brings three sets of
 * links in line with the wanted state: the product's category links, the variations' category
 * links and the product-to-variation links. Write saves the product, saves each variation into a
 * code-to-link map and points the wanted relations' Child at those links. GroupRelations then
 * diffs them against the relations stored now. Additions and updates are applied before removals,
 * and variations whose link to the product was removed are deleted afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;
using log4net;
using Mediachase.Commerce.Catalog;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Epi.Extensions;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Common.Catalog;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
	public class ProductWriter<TProductDto, TProduct, TVariation> : IWriter<TProductDto, ProductToSave<TProduct, TVariation>>
		where TProductDto : IProductDto
		where TProduct : ProductContent
		where TVariation : VariationContent
	{
		private readonly IContentRepository _contentRepository;
		private readonly IRelationRepository _relationRepository;
		private readonly ReferenceConverter _referenceConverter;
		private readonly ILogMessageBuilder _logMessageBuilder;
		private readonly ILog _log;
		public ProductWriter(IContentRepository contentRepository,
			IRelationRepository relationRepository,
			ReferenceConverter referenceConverter,
			IStorefrontLoggerFactory loggerFactory,
			ILogMessageBuilder logMessageBuilder)
		{
			_contentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
			_relationRepository = relationRepository ?? throw new ArgumentNullException(nameof(relationRepository));
			_referenceConverter = referenceConverter ?? throw new ArgumentNullException(nameof(referenceConverter));
			_logMessageBuilder = logMessageBuilder ?? throw new ArgumentNullException(nameof(logMessageBuilder));
			if (loggerFactory == null)
			{
				throw new ArgumentNullException(nameof(loggerFactory));
			}
			_log = loggerFactory.ProgressLog;
		}

		/// <summary>
		/// This is an iterator: each item is saved inside one profiling step just before it is
		/// yielded. Nothing is written until the result is enumerated, and a null transformedItems
		/// throws only at the first enumeration.
		/// </summary>
		public IEnumerable<TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>>> Write(
			ImportContext context,
			IEnumerable<TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>>> transformedItems,
			IRuntimeProfilingItem profilingItem)
		{
			if (transformedItems == null)
			{
				throw new ArgumentNullException(nameof(transformedItems));
			}

			foreach (var transformedItem in transformedItems)
			{
				var productToSave = transformedItem.Target;
				profilingItem.MonitorStep(() =>
				{
					var productLink = SaveProduct(productToSave.Product);
					_log.Info(_logMessageBuilder.Save(productToSave.Product));
					// The link is rebuilt from its ID with version 0, so relation lookups and
					// comparisons use the version-free link rather than the link of the published
					// version.
					productLink = _referenceConverter.GetContentLink(productLink.ID, CatalogContentType.CatalogEntry, 0);

					var variationLinks = GetVariationLinks(productToSave.Variations);

					var relationsToAdd = new List<Relation>();
					var relationsToRemove = new List<Relation>();

					// This must come before GroupRelations, which compares the Child of each
					// wanted relation, and those links only exist once the variations are saved.
					SetContentReferenceOnRelations(productToSave, variationLinks, productLink);
					GroupRelations(productLink, productToSave, variationLinks.Select(x => x.Value).ToArray(), relationsToAdd,
						relationsToRemove);

					_relationRepository.UpdateRelations(relationsToAdd);
					_relationRepository.RemoveRelations(relationsToRemove);

					// Variations unlinked from this product are deleted outright, forced and
					// without access checks, rather than only detached.
					foreach (var productVariation in relationsToRemove.OfType<ProductVariation>())
					{
						_contentRepository.Delete(productVariation.Child, true, AccessLevel.NoAccess);
						_log.Info(_logMessageBuilder.Delete<VariationContent>(productVariation.Child));
					}
					_log.Info(_logMessageBuilder.Done(productToSave.Product));
				});

				yield return transformedItem;
			}
		}

		/// <summary>
		/// Wanted variation category relations are keyed by variation code and get the saved link
		/// for that code. A code absent from variationLinks gets whatever GetValueOrDefault yields
		/// for a missing key.
		/// </summary>
		protected virtual void SetContentReferenceOnRelations(ProductToSave<TProduct, TVariation> productToSave, IDictionary<string, ContentReference> variationLinks, ContentReference productLink)
		{
			foreach (var kvp in productToSave.VariationCategoryRelations)
			{
				foreach (var variationCategoryRelation in kvp.Value)
				{
					variationCategoryRelation.Child = variationLinks.GetValueOrDefault(kvp.Key);
				}
			}

			foreach (var productCategoryRelation in productToSave.ProductCategoryRelations)
			{
				productCategoryRelation.Child = productLink;
			}
		}

		/// <summary>
		/// Reads the product's stored category parents and variation children. It then appends the
		/// mapper's differences for the product's categories, each variation's categories and the
		/// product-to-variation links.
		/// </summary>
		protected virtual void GroupRelations(ContentReference productLink, ProductToSave<TProduct, TVariation> productToSave, IReadOnlyCollection<ContentReference> variationLinks,
			List<Relation> relationsToAdd, List<Relation> relationsToRemove)
		{
			var productNodeRelations = _relationRepository.GetParents<NodeEntryRelation>(productLink);
			var productVariationRelations = _relationRepository.GetChildren<ProductVariation>(productLink);

			CategoryRelations(productNodeRelations, productToSave.ProductCategoryRelations, relationsToAdd, relationsToRemove);
			VariationCategoryRelations(variationLinks, productToSave.VariationCategoryRelations.SelectMany(x => x.Value), relationsToAdd, relationsToRemove);
			VariationProductRelations(productVariationRelations, variationLinks, productLink, relationsToAdd, relationsToRemove);
		}

		private static void VariationProductRelations(IEnumerable<ProductVariation> productVariationRelations, IEnumerable<ContentReference> variationLinks,
			ContentReference productLink, List<Relation> relationsToAdd, List<Relation> relationsToRemove)
		{
			var wrapper = ContentRelationMapper<ProductVariation>.GetRelations(productVariationRelations, variationLinks, productLink);

			relationsToAdd.AddRange(wrapper.RelationsToAddOrUpdate);
			relationsToRemove.AddRange(wrapper.RelationsToRemove);
		}

		private static void CategoryRelations(IEnumerable<NodeEntryRelation> productNodeRelations,
			IEnumerable<NodeEntryRelation> productNodeEntryRelations, List<Relation> relationsToAdd,
			List<Relation> relationsToRemove)
		{
			// CompareNodeEntryRelations decides when a stored and a wanted node relation count as
			// the same.
			var wrapper = ContentRelationMapper<NodeEntryRelation>.GetRelations(productNodeRelations,
				productNodeEntryRelations, ContentRelationMapper<NodeEntryRelation>.CompareNodeEntryRelations);

			relationsToAdd.AddRange(wrapper.RelationsToAddOrUpdate.ToList());
			relationsToRemove.AddRange(wrapper.RelationsToRemove.ToList());
		}

		private void VariationCategoryRelations(IEnumerable<ContentReference> variationLinks,
			IEnumerable<NodeEntryRelation> variationNodeEntryRelations, List<Relation> relationsToAdd,
			List<Relation> relationsToRemove)
		{
			// Materialized once, since it is filtered again for every variation.
			var variationCategoryRelations = variationNodeEntryRelations.ToList();

			foreach (var variationLink in variationLinks)
			{
				// Each variation is diffed against its own stored parents and against only those
				// wanted relations whose Child matches its link, ignoring work ID.
				var categoryRelations = _relationRepository.GetParents<NodeEntryRelation>(variationLink);
				CategoryRelations(categoryRelations, variationCategoryRelations.Where(x => x.Child.CompareToIgnoreWorkID(variationLink)),
					relationsToAdd, relationsToRemove);
			}
		}

		/// <summary>
		/// Maps each saved variation's Code to its version-free link. A repeated Code makes
		/// Dictionary.Add throw, but only after that duplicate variation has already been
		/// published.
		/// </summary>
		private Dictionary<string, ContentReference> GetVariationLinks(IEnumerable<TVariation> variations)
		{
			var variationLinks = new Dictionary<string, ContentReference>();
			foreach (var variation in variations)
			{
				var savedVariation = SaveVariation(variation);

				_log.Info(_logMessageBuilder.Save(variation));

				var variationLink = _referenceConverter.GetContentLink(savedVariation.ID, CatalogContentType.CatalogEntry, 0);
				variationLinks.Add(variation.Code, variationLink);

				_log.Info(_logMessageBuilder.Done(variation));
			}

			return variationLinks;
		}

		/// <summary>
		/// AccessLevel.NoAccess makes the save skip the access check for the current user.
		/// </summary>
		protected virtual ContentReference SaveProduct(TProduct product)
		{
			return _contentRepository.Save(product, SaveAction.Publish, AccessLevel.NoAccess);
		}

		protected virtual ContentReference SaveVariation(TVariation variation)
		{
			return _contentRepository.Save(variation, SaveAction.Publish, AccessLevel.NoAccess);
		}
	}
}
