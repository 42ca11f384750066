/*
 * Rebuilds one entry's list of related-product associations from a staged record, reusing the
 * associations that already exist.
 */
using System.Collections.Generic;
using System.Linq;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
	public partial class RelatedProductTransformer<TRelatedProductDto>
	{
		private TransformedItem<TRelatedProductDto, RelatedProductToSave> TransformRelatedProduct(TRelatedProductDto relatedProductDto, Dictionary<string, ContentReference> contentReferences)
		{
			// An unknown record is logged and skipped, and null means nothing is saved for it.
			if (!contentReferences.TryGetValue(relatedProductDto.RecordId, out var contentReference))
			{
				_log.WarnFormat("Related products of {0} skipped: no such entry.", relatedProductDto.RecordId);
				return null;
			}

			var existing = _associationRepository.GetAssociations(contentReference).ToArray();
			var associations = new List<Association>();
			foreach (var relation in relatedProductDto.ProductRelations)
			{
				// Each related record id is looked up in the same map; a missing target is logged
				// and skipped, and the remaining relations are still processed.
				if (!contentReferences.TryGetValue(relation.RelatedProductRecordId, out var target))
				{
					_log.WarnFormat("Related product {0} of {1} skipped: no such entry.", relation.RelatedProductRecordId, relatedProductDto.RecordId);
					continue;
				}

				// An association that already points at the target, compared ignoring the work id,
				// is reused as it is; only new targets get a fresh Association.
				associations.Add(existing.FirstOrDefault(x => x.Target.CompareToIgnoreWorkID(target)) ?? new Association { Target = target });
			}

			return TransformedItem.Create(relatedProductDto, new RelatedProductToSave(contentReference, associations));
		}
	}
}
