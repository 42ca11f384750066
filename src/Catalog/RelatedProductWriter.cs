/*
 * Replaces the stored associations of each entry with the wanted ones, one entry per monitored
 * step. Nothing is saved until the returned sequence is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Commerce.Catalog.Linking;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
	public class RelatedProductWriter<TRelatedProductDto> : IWriter<TRelatedProductDto, RelatedProductToSave>
		where TRelatedProductDto : IRelatedProductDto
    {
		private readonly IAssociationRepository _associationRepository;

		public RelatedProductWriter(IAssociationRepository associationRepository)
        {
			if (associationRepository == null)
			{
				throw new ArgumentNullException(nameof(associationRepository));
			}
			_associationRepository = associationRepository;
        }

		public IEnumerable<TransformedItem<TRelatedProductDto, RelatedProductToSave>> Write(ImportContext context,
			IEnumerable<TransformedItem<TRelatedProductDto, RelatedProductToSave>> transformedItems, IRuntimeProfilingItem profilingItem)
		{
			foreach (var transformedItem in transformedItems)
			{
				var relatedProductToSave = transformedItem.Target;
				profilingItem.MonitorStep(() =>
				{
					var existingRelations = _associationRepository.GetAssociations(relatedProductToSave.ContentReference).ToArray();
					// Every wanted association gets this entry as Source before it is compared or
					// saved.
					relatedProductToSave.EntryRelations.ForEach(x => x.Source = relatedProductToSave.ContentReference);

					// Stored associations whose Target is not wanted are removed. With stored
					// targets A and B and wanted targets B and C, A is removed and B and C are
					// updated.
					var relationsToRemove = existingRelations.Where(x => relatedProductToSave.EntryRelations.All(y => y.Target != x.Target));
					_associationRepository.RemoveAssociations(relationsToRemove);
					_associationRepository.UpdateAssociations(relatedProductToSave.EntryRelations);
				});

				yield return transformedItem;
			}
		}
	}
}
