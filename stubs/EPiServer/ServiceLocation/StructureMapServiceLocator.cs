// Stand-in for EPiServer CMS (EPiServer.ServiceLocation.StructureMapServiceLocator): a service locator over a StructureMap container.
using System;
using System.Collections.Generic;
using StructureMap;

namespace EPiServer.ServiceLocation
{
    public class StructureMapServiceLocator : IServiceLocator
    {
        private readonly IContainer _container;

        public StructureMapServiceLocator(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public T GetInstance<T>()
        {
            return _container.GetInstance<T>();
        }

        public IEnumerable<T> GetAllInstances<T>()
        {
            return _container.GetAllInstances<T>();
        }
    }
}
