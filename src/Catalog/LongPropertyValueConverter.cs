/*
 * Handles Long targets on String Episerver properties whose value type is decimal or nullable
 * decimal, converting with invariant culture.
 */
namespace Prinerio.Storefront.Connector.Epi.Catalog
{
	using EPiServer.Core;
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using Prinerio.Storefront.Connector.Common.Catalog;

	public class LongPropertyValueConverter: IPropertyValueConverter
	{
		private static readonly HashSet<Type> ValidPropertyValueTypes = new HashSet<Type>
		{
			typeof(decimal),
			typeof(decimal?)
		};


		public bool CanConvert(PropertyType propertyType, object value, PropertyData epiProperty)
		{
			return propertyType == PropertyType.Long
				   && epiProperty.Type == PropertyDataType.String
				   && ValidPropertyValueTypes.Contains(epiProperty.PropertyValueType);
		}

		public object Convert(PropertyType propertyType, object value, PropertyData epiProperty)
		{
			// The result is a decimal rather than a long, in line with the decimal value type
			// checked above, so fractional input keeps its fraction.
			return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
		}
	}
}
