// Stand-in for EPiServer CMS (EPiServer.Data.Dynamic.DynamicDataStoreFactory): one in-memory store per stored type.
using System;
using System.Collections.Concurrent;

namespace EPiServer.Data.Dynamic
{
    public class DynamicDataStoreFactory
    {
        private readonly ConcurrentDictionary<Type, DynamicDataStore> _stores = new ConcurrentDictionary<Type, DynamicDataStore>();

        public virtual DynamicDataStore CreateStore(Type type)
        {
            return _stores.GetOrAdd(type, x => new DynamicDataStore());
        }
    }
}
