/*
 * Converts incoming values into Episerver boolean properties, accepting integer text as well as
 * boolean values.
 */
using Prinerio.Storefront.Connector.Common.Catalog;
using EPiServer.Core;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class BooleanPropertyValueConverter : IPropertyValueConverter
    {
        private static readonly HashSet<PropertyType> ValidPropertyTypes = new HashSet<PropertyType>
        {
            PropertyType.YesNo,
            PropertyType.Boolean
        };

        public bool CanConvert(PropertyType propertyType, object value, PropertyData epiProperty)
        {
            // Both the DTO type and the Episerver property type must be boolean, so YesNo data
            // aimed at a non-boolean property is left to other converters.
            return ValidPropertyTypes.Contains(propertyType) && epiProperty.Type == PropertyDataType.Boolean;
        }

        public object Convert(PropertyType propertyType, object value, PropertyData epiProperty)
        {
            // Integer text maps zero to false and any other number to true: "0" gives false and
            // "2" gives true.
            if (int.TryParse(value.ToString(), out int typedValue))
            {
                return System.Convert.ToBoolean(typedValue, CultureInfo.InvariantCulture);
            }
            else
            {
                return System.Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
