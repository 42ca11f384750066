/*
 * Declares a converter pair: CanConvert tests a property type, an incoming value and the target
 * property, and Convert produces the value to store.
 */
using Prinerio.Storefront.Connector.Common.Catalog;
using EPiServer.Core;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public interface IPropertyValueConverter
    {
        bool CanConvert(PropertyType propertyType, object value, PropertyData epiProperty);
        object Convert(PropertyType propertyType, object value, PropertyData epiProperty);
    }
}
