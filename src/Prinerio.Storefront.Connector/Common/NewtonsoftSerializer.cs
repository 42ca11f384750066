/*
 * Serializes and deserializes JSON with Newtonsoft.Json through one settings object whose only
 * converter acts on reading; writing falls back to default serialization because the converter
 * sets CanWrite to false.
 */
using System;
using Newtonsoft.Json;
using Prinerio.Storefront.Connector.Common.Catalog;

namespace Prinerio.Storefront.Connector.Common
{
    // JSON through Newtonsoft.Json. The DTO interfaces of Common.Catalog (IXyz) are read as their classes (Xyz),
    // so a document or a collection typed by interface deserializes as well.
    public class NewtonsoftSerializer : ISerializer
    {
        private readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            Converters = { new DtoInterfaceConverter() }
        };

        public string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, _settings);
        }

        public object Deserialize(string json, Type type)
        {
            return JsonConvert.DeserializeObject(json, type, _settings);
        }

        private class DtoInterfaceConverter : JsonConverter
        {
            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType)
            {
                return Implementation(objectType) != null;
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // Passing the concrete class means CanConvert is false for it, so this converter
                // is not entered again for the same value; interface-typed members nested inside
                // the class still go through it.
                return serializer.Deserialize(reader, Implementation(objectType));
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }

            private static Type Implementation(Type type)
            {
                // Maps an interface to the type named without its first character in the same
                // namespace and assembly, e.g. IProductDto to ProductDto. Any other type gives
                // null, and so does an interface with no such class, because GetType returns null
                // then.
                return type.IsInterface && type.Namespace == typeof(IProductDto).Namespace
                    ? type.Assembly.GetType(type.Namespace + "." + type.Name.Substring(1))
                    : null;
            }
        }
    }
}
