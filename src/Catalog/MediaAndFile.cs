/*
 * Pairs a media content item with its file information and asset metadata for saving against an
 * entry.
 */
namespace Prinerio.Storefront.Connector.Epi.Catalog
{
	using Prinerio.Storefront.Connector.Catalog;
	using EPiServer.Core;
	using System;

	public class MediaAndFile<TMedia>
		where TMedia : MediaData
	{
		public MediaAndFile(TMedia media, FileInformation fileInformation, string assetType, string groupName, string identifier, int? sortOrder)
		{
			if (media == null)
			{
				throw new ArgumentNullException(nameof(media));
			}

			Media = media;
			FileInformation = fileInformation;
			// Null asset type and group name are stored as empty strings, while file information,
			// identifier and sort order may stay null.
			AssetType = assetType ?? string.Empty;
			GroupName = groupName ?? string.Empty;
			Identifier = identifier;
			SortOrder = sortOrder;
		}

		public TMedia Media { get; }
		public FileInformation FileInformation { get; }
		public string GroupName { get; set; }
		public string AssetType { get; set; }
		public string Identifier { get; }
		public int? SortOrder { get; }
	}
}
