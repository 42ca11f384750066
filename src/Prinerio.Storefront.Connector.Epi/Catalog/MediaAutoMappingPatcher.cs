namespace Prinerio.Storefront.Connector.Epi.Catalog
{
	using Prinerio.Storefront.Connector.Common.Catalog;
	using EPiServer.Commerce.Catalog.ContentTypes;
	using EPiServer.Core;
	using System.Collections.Generic;

	public class MediaAutoMappingPatcher<TEntryMediaDto, TEntry, TMedia> : AutoMappingBasePatcher<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>
		where TEntryMediaDto : IEntryMediaDto
		where TEntry : CatalogContentBase, IAssetContainer
		where TMedia : MediaData
	{
		public MediaAutoMappingPatcher(IEnumerable<IPropertyValueConverter> propertyValueConverters) : base(propertyValueConverters)
		{
		}
	}
}
