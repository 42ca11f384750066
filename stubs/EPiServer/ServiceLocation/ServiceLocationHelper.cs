// Stand-in for EPiServer CMS (EPiServer.ServiceLocation.ServiceLocationHelper): the initialization engine's access to the services.
using System;

namespace EPiServer.ServiceLocation
{
    public class ServiceLocationHelper
    {
        public ServiceLocationHelper(IServiceLocator advanced)
        {
            Advanced = advanced ?? throw new ArgumentNullException(nameof(advanced));
        }

        public IServiceLocator Advanced { get; }
    }
}
