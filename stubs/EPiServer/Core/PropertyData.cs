// Stand-in for EPiServer CMS (EPiServer.Core.PropertyData): describes one property of a content type.
using System;

namespace EPiServer.Core
{
    public class PropertyData
    {
        public PropertyData(string name, PropertyDataType type, Type propertyValueType)
        {
            Name = name;
            Type = type;
            PropertyValueType = propertyValueType;
        }

        public string Name { get; }

        public PropertyDataType Type { get; }

        public Type PropertyValueType { get; }
    }
}
