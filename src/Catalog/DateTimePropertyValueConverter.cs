/*
 * Converts a value to DateTime using invariant culture, and accepts only DateTime targets whose
 * Episerver property is stored as a Date.
 */
namespace Prinerio.Storefront.Connector.Epi.Catalog
{
	using EPiServer.Core;
	using System;
	using System.Globalization;
	using Prinerio.Storefront.Connector.Common.Catalog;

	public class DateTimePropertyValueConverter: IPropertyValueConverter
	{
		public bool CanConvert(PropertyType propertyType, object value, PropertyData epiProperty)
		{
			return propertyType == PropertyType.DateTime && epiProperty.Type == PropertyDataType.Date;
		}

		public object Convert(PropertyType propertyType, object value, PropertyData epiProperty)
		{
			// Invariant culture keeps string parsing independent of the server's regional
			// settings.
			return System.Convert.ToDateTime(value, CultureInfo.InvariantCulture);
		}
	}
}
