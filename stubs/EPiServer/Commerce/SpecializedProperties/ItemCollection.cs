// Stand-in for EPiServer Commerce (EPiServer.Commerce.SpecializedProperties.ItemCollection<T>): a list property of catalog content; clones its items.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace EPiServer.Commerce.SpecializedProperties
{
    public class ItemCollection<T> : Collection<T>, ICloneable
    {
        public ItemCollection()
        {
        }

        public ItemCollection(IEnumerable<T> items)
            : base(items.ToList())
        {
        }

        public object Clone()
        {
            return new ItemCollection<T>(this.Select(x => x is ICloneable item ? (T)item.Clone() : x));
        }
    }
}
