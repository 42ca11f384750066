/*
 * A staged property: a key, a property type and a value per language.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class PropertyDto : IPropertyDto
    {
        public string KeyName { get; set; }

        public PropertyType PropertyType { get; set; }

        public ILocalizedValue Value { get; set; }
    }
}
