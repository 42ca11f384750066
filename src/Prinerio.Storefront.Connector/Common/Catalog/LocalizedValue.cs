using System;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    // A property's value per language, staged as {"en": "Red", "sv": "Röd"}; null for a language without one.
    public class LocalizedValue : Dictionary<string, object>, ILocalizedValue
    {
        public LocalizedValue()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public object Get(string language)
        {
            return TryGetValue(language, out var value) ? value : null;
        }
    }
}
