/*
 * Saves each transformed product kit to the content repository and brings its category and
 * bundle-entry relations in line with the incoming data. For each item the bundle is saved and
 * published, and its link is rebuilt from the content ID. The relations already stored around the
 * kit are then read, the incoming relations are pointed at the saved kit, and a mapper splits them
 * into relations to add or update and relations to remove. The method is an iterator, so nothing
 * is written until the caller enumerates the result, and each item is written only as it is
 * reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Logging;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;
using log4net;
using Mediachase.Commerce.Catalog;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
	public class ProductKitWriter<TProductKitDto, TProductKit> : IWriter<TProductKitDto, ProductKitToSave<TProductKit>>
		where TProductKitDto : IProductKitDto
		where TProductKit : BundleContent, Connector.Catalog.IBundleConfiguration
	{
		private readonly IContentRepository _contentRepository;
		private readonly IRelationRepository _relationRepository;
		private readonly ILogMessageBuilder _logMessageBuilder;
		private readonly ReferenceConverter _referenceConverter;
		private readonly ILog _log;

		public ProductKitWriter(IContentRepository contentRepository, IRelationRepository relationRepository, IStorefrontLoggerFactory loggerFactory, ILogMessageBuilder logMessageBuilder, ReferenceConverter referenceConverter)
		{
			_contentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
			_relationRepository = relationRepository ?? throw new ArgumentNullException(nameof(relationRepository));
			_logMessageBuilder = logMessageBuilder ?? throw new ArgumentNullException(nameof(logMessageBuilder));
			_referenceConverter = referenceConverter ?? throw new ArgumentNullException(nameof(referenceConverter));

			if (loggerFactory == null)
			{
				throw new ArgumentNullException(nameof(loggerFactory));
			}

			// Only the progress log is taken from the factory; the factory itself is not kept.
			_log = loggerFactory.ProgressLog;
		}

		public IEnumerable<TransformedItem<TProductKitDto, ProductKitToSave<TProductKit>>> Write(ImportContext context, IEnumerable<TransformedItem<TProductKitDto, ProductKitToSave<TProductKit>>> transformedItems, IRuntimeProfilingItem profilingItem)
		{
			foreach (var item in transformedItems)
			{
				var saveObject = item.Target;

				// The kit is saved first because every relation below needs the saved kit's link.
				var contentReference = SaveProductKit(saveObject.Bundle);

				// The link is rebuilt from the numeric content ID through the converter. The
				// relation lookups and comparisons below therefore use that reference, not the one
				// Save returned.
				contentReference = _referenceConverter.GetContentLink(contentReference.ID);

				_log.Info(_logMessageBuilder.Save(saveObject.Bundle));

				var relationsToUpdate = new List<Relation>();
				var relationsToRemove = new List<Relation>();

				// Both directions are read because the kit is the child in its category relations
				// and the parent in its bundle entries. GroupRelations later separates them by
				// relation type.
				var relations = _relationRepository.GetChildren<Relation>(contentReference)
					.Concat(_relationRepository.GetParents<Relation>(contentReference))
					.ToArray();

				// This must run before GroupRelations so the incoming relations carry the saved
				// kit's link when they are compared with the stored ones.
				SetContentReferenceOnRelations(saveObject, contentReference);

				GroupRelations(relations, saveObject, relationsToUpdate, relationsToRemove);

				// Additions and updates are applied before removals.
				_relationRepository.UpdateRelations(relationsToUpdate);
				_relationRepository.RemoveRelations(relationsToRemove);

				_log.Info(_logMessageBuilder.Done(saveObject.Bundle));

				// The item is yielded unchanged, and only after all of its writes have been
				// issued.
				yield return item;
			}
		}

		/// <summary>
		/// Sets Child on each incoming category relation and Parent on each bundle entry to the
		/// kit's link. These objects belong to the save object and are changed in place.
		/// </summary>
		protected virtual void SetContentReferenceOnRelations(ProductKitToSave<TProductKit> productKitToSave, ContentReference productKitLink)
		{
			foreach (var relation in productKitToSave.CategoryRelations)
			{
				relation.Child = productKitLink;
			}

			foreach (var bundleEntry in productKitToSave.BundleEntries)
			{
				bundleEntry.Parent = productKitLink;
			}
		}

		/// <summary>
		/// Sorts the stored relations into NodeEntryRelation and BundleEntry with OfType. Each set
		/// is passed to the mapper with its incoming counterpart and comparer, and the mapper's
		/// results are appended to the caller's two lists.
		/// </summary>
		protected virtual void GroupRelations(Relation[] relations, ProductKitToSave<TProductKit> productKitToSave, List<Relation> relationsToAdd, List<Relation> relationsToRemove)
		{
			var categoryRelations = ContentRelationMapper<NodeEntryRelation>.GetRelations(
				relations.OfType<NodeEntryRelation>(),
				productKitToSave.CategoryRelations,
				ContentRelationMapper<NodeEntryRelation>.CompareNodeEntryRelations);

			relationsToAdd.AddRange(categoryRelations.RelationsToAddOrUpdate);
			relationsToRemove.AddRange(categoryRelations.RelationsToRemove);

			var bundleRelations = ContentRelationMapper<BundleEntry>.GetRelations(
				relations.OfType<BundleEntry>(),
				productKitToSave.BundleEntries,
				ContentRelationMapper<BundleEntry>.CompareBundleEntries);

			relationsToAdd.AddRange(bundleRelations.RelationsToAddOrUpdate);
			relationsToRemove.AddRange(bundleRelations.RelationsToRemove);
		}

		protected virtual ContentReference SaveProductKit(TProductKit productKit)
		{
			// The content is saved as the current version, with validation skipped and published
			// in the same call. NoAccess is passed as the access level for the call.
			return _contentRepository.Save(productKit, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation | SaveAction.Publish, AccessLevel.NoAccess);
		}
	}
}
