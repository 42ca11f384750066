// Stand-in for EPiServer CMS (EPiServer.ServiceLocation.IServiceLocator): resolves services.
using System.Collections.Generic;

namespace EPiServer.ServiceLocation
{
    public interface IServiceLocator
    {
        T GetInstance<T>();

        IEnumerable<T> GetAllInstances<T>();
    }
}
