using EPiServer.ServiceLocation;
using Prinerio.Storefront.Connector.Bootstrapper;
using Prinerio.Storefront.Connector.Epi;
using StructureMap;

namespace Prinerio.Storefront.Connector.Tests.Epi
{
    // The stand-in's services plus the add-on's global and module registrations, as a site's start and a module run join them.
    internal static class EpiContainer
    {
        public static IContainer Create()
        {
            var registration = new ProjectDependencyRegistration();
            return new Container(c =>
            {
                // StructureMap makes the last registration for a type its default. The order is
                // base services, then global, then module registrations, as a site's start applies
                // them.
                c.AddRegistry<EPiServerStandInRegistry>();
                registration.RegisterDependenciesInGlobalContainer(c);
                registration.RegisterDependenciesInModuleContainer(new RegistrationContext(c));
            });
        }
    }
}
