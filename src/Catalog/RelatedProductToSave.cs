/*
 * Carries one catalog entry's link together with the associations it should have after the
 * related-product write.
 */
using System.Collections.Generic;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
	public class RelatedProductToSave
	{
		private readonly ContentReference _contentReference;
		private readonly List<Association> _entryRelations;

		public RelatedProductToSave(ContentReference contentReference, List<Association> entryRelations)
		{
			_contentReference = contentReference;
			_entryRelations = entryRelations;
		}

		public ContentReference ContentReference
		{
			get { return _contentReference; }
		}

		/// <summary>
		/// Returns the same list given to the constructor, so changes the writer makes to its items
		/// are visible to every holder.
		/// </summary>
		public List<Association> EntryRelations
		{
			get { return _entryRelations; }
		}
	}
}
