/*
 * Converts a value to int using invariant culture for Integer targets whose Episerver property is
 * a Number property.
 */
namespace Prinerio.Storefront.Connector.Epi.Catalog
{
	using EPiServer.Core;
	using System.Globalization;
	using Prinerio.Storefront.Connector.Common.Catalog;

	public class IntegerPropertyValueConverter: IPropertyValueConverter
	{
		public bool CanConvert(PropertyType propertyType, object value, PropertyData epiProperty)
		{
			return propertyType == PropertyType.Integer && epiProperty.Type == PropertyDataType.Number;
		}

		public object Convert(PropertyType propertyType, object value, PropertyData epiProperty)
		{
			// A fractional double or decimal is rounded to even, so 2.5 gives 2 and 3.5 gives 4.
			return System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
		}
	}
}
