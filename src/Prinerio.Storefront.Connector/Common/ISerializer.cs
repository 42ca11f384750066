/*
 * Contract for turning objects into strings and back into a given Type.
 */
using System;

namespace Prinerio.Storefront.Connector.Common
{
    public interface ISerializer
    {
        string Serialize(object value);

        object Deserialize(string json, Type type);
    }
}
