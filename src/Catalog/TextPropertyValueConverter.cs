/*
 * Converts incoming values to strings for text-like property types, but only when the target
 * property stores a string or long string.
 */
using Prinerio.Storefront.Connector.Common.Catalog;
using EPiServer.Core;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class TextPropertyValueConverter : IPropertyValueConverter
    {
        private static readonly HashSet<PropertyType> ValidPropertyTypes = new HashSet<PropertyType> { PropertyType.Char, PropertyType.Text, PropertyType.Integer, PropertyType.Large };
        private static readonly HashSet<PropertyDataType> ValidDataTypes = new HashSet<PropertyDataType> { PropertyDataType.LongString, PropertyDataType.String };

        public bool CanConvert(PropertyType propertyType, object value, PropertyData epiProperty)
        {
            // Both sets must match, and the value itself is not inspected: an Integer value bound
            // for a String property qualifies, while a Text value bound for a property of any
            // other data type does not.
            return ValidPropertyTypes.Contains(propertyType) && ValidDataTypes.Contains(epiProperty.Type);
        }

        public object Convert(PropertyType propertyType, object value, PropertyData epiProperty)
        {
            // Null is passed through as null, because Convert.ToString would turn a null object
            // into an empty string.
            if (value == null)
            {
                return null;
            }

            // Invariant culture keeps the text independent of the server culture, so 1234.5 always
            // becomes "1234.5" and never "1234,5".
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
