/*
 * Copies mapped properties from an entry's media DTOs onto the media items being added or updated
 * for that entry, in the given language.
 */
namespace Prinerio.Storefront.Connector.Epi.Catalog
{
	using Prinerio.Storefront.Connector.Common.Catalog;
	using EPiServer.Commerce.Catalog.ContentTypes;
	using EPiServer.Core;
	using System.Collections.Generic;
	using System.Linq;

	public class MediaAutoMappingPatcher<TEntryMediaDto, TEntry, TMedia> : AutoMappingBasePatcher<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>
		where TEntryMediaDto : IEntryMediaDto
		where TEntry : CatalogContentBase, IAssetContainer
		where TMedia : MediaData
	{
		public MediaAutoMappingPatcher(IEnumerable<IPropertyValueConverter> propertyValueConverters) : base(propertyValueConverters)
		{
		}

		protected override void PatchItem(TransformedItem<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>> item, string language)
		{
			foreach (var mediaAndFile in item.Target.MediaToAdd.Concat(item.Target.MediaToUpdate))
			{
				// Media are matched to DTO items by Identifier with ordinal string equality, and
				// the first match wins; media with no match or null properties are left unchanged.
				var properties = item.Source.Media.FirstOrDefault(x => x.Identifier == mediaAndFile.Identifier)?.Properties;

				if (properties != null)
				{
					Map(properties, mediaAndFile.Media, language);
				}
			}
		}
	}
}
