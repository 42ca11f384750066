/*
 * A staged property: key name, declared type, and a per-language value.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IPropertyDto
    {
        string KeyName { get; }

        PropertyType PropertyType { get; }

        ILocalizedValue Value { get; }
    }
}
