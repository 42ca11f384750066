// Stand-in for EPiServer CMS (EPiServer.Data.Dynamic.DynamicDataStore): an in-memory store of object copies.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EPiServer.Data.Dynamic
{
    public class DynamicDataStore
    {
        private static readonly MethodInfo CloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        private readonly Dictionary<Identity, object> _items = new Dictionary<Identity, object>();

        public IOrderedQueryable<T> Items<T>()
        {
            lock (_items)
            {
                return new EnumerableQuery<T>(_items.Values.OfType<T>().Select(Copy).ToList());
            }
        }

        public Identity Save(object value)
        {
            var data = value as IDynamicData;
            var id = data?.Id ?? Identity.NewIdentity();
            if (data != null)
            {
                data.Id = id;
            }

            lock (_items)
            {
                // Only a shallow copy is kept, so objects held in its fields stay shared with the
                // caller; EPiServer serializes them to the database.
                _items[id] = Copy(value);
            }

            return id;
        }

        public void DeleteAll()
        {
            lock (_items)
            {
                _items.Clear();
            }
        }

        private static T Copy<T>(T value)
        {
            return (T)CloneMethod.Invoke(value, null);
        }
    }
}
