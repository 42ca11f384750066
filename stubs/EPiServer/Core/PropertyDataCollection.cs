// Stand-in for EPiServer CMS (EPiServer.Core.PropertyDataCollection): the properties a content type declares, by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EPiServer.Core
{
    public class PropertyDataCollection
    {
        private readonly Dictionary<string, PropertyData> _properties = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        public PropertyDataCollection(Type contentType)
        {
            // Reflection over the type's writable public properties of five CLR types builds this
            // list; Episerver's collection instead holds one content item's property values.
            var declared = contentType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(x => x.CanWrite && x.GetIndexParameters().Length == 0 && x.DeclaringType.Assembly != typeof(ContentData).Assembly);
            foreach (var property in declared)
            {
                var type = ToDataType(Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
                if (type.HasValue)
                {
                    _properties[property.Name] = new PropertyData(property.Name, type.Value, property.PropertyType);
                }
            }
        }

        public PropertyData this[string name] => _properties.TryGetValue(name, out var property) ? property : null;

        private static PropertyDataType? ToDataType(Type type)
        {
            if (type == typeof(bool)) return PropertyDataType.Boolean;
            if (type == typeof(DateTime)) return PropertyDataType.Date;
            if (type == typeof(int)) return PropertyDataType.Number;
            if (type == typeof(string) || type == typeof(decimal)) return PropertyDataType.String;
            return null;
        }
    }
}
