/*
 * A value looked up by language code; LocalizedValue returns null when none exists.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface ILocalizedValue
    {
        object Get(string language);
    }
}
