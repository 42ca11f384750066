// Stand-in for EPiServer CMS (EPiServer.Core.ContentData): base of all content; Property lists the properties a content type declares.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;

namespace EPiServer.Core
{
    public abstract class ContentData
    {
        private static readonly ConcurrentDictionary<Type, PropertyDataCollection> Properties = new ConcurrentDictionary<Type, PropertyDataCollection>();

        public ContentReference ContentLink { get; set; } = ContentReference.EmptyReference;

        public ContentReference ParentLink { get; set; }

        public string Name { get; set; }

        public string RouteSegment { get; set; }

        /// <summary>
        /// Cached per type and shared by all instances of that type, unlike EPiServer, where each
        /// content instance owns its own property collection holding its values.
        /// </summary>
        public virtual PropertyDataCollection Property => Properties.GetOrAdd(GetType(), type => new PropertyDataCollection(type));

        public void SetValue(string index, object value)
        {
            var property = GetType().GetProperty(index, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                           ?? throw new ArgumentException("Unknown property " + index, nameof(index));
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            property.SetValue(this, value == null || type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
        }

        public virtual object CreateWritableClone()
        {
            var clone = MemberwiseClone();
            for (var type = GetType(); type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.GetValue(this) is ICloneable value)
                    {
                        field.SetValue(clone, value.Clone());
                    }
                }
            }

            return clone;
        }
    }
}
