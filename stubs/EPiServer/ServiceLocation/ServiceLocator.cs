// Stand-in for EPiServer CMS (EPiServer.ServiceLocation.ServiceLocator): the locator the host sets at start-up.
using System;

namespace EPiServer.ServiceLocation
{
    public static class ServiceLocator
    {
        public static IServiceLocator Current { get; private set; }

        public static void SetLocator(IServiceLocator locator)
        {
            Current = locator ?? throw new ArgumentNullException(nameof(locator));
        }
    }
}
