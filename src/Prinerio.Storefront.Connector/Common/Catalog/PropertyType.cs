/*
 * The value types a staged property can declare; Text is the default, as value zero.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public enum PropertyType
    {
        Text,
        Char,
        Large,
        Integer,
        Long,
        Decimal,
        Boolean,
        YesNo,
        DateTime
    }
}
