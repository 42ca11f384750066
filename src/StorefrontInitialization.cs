using System.Web;
using System.Web.Hosting;
using Prinerio.Storefront.Connector.Bootstrapper;
using Prinerio.Storefront.Connector.Epi.Features;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using StructureMap;

namespace Prinerio.Storefront.Connector.Epi
{
    [InitializableModule]
    public class StorefrontInitialization : IInitializableModule
    {
        public void Initialize(InitializationEngine context)
        {
            var container = context.Locate.Advanced.GetInstance<IContainer>();
            // A registration in the container, such as a project's subclass, wins over the
            // default.
            var registration = container.TryGetInstance<IProjectDependencyRegistration>() ?? new ProjectDependencyRegistration();

            // Runs before the HttpContext check, so jobs and tests, which have none, still
            // initialize.
            StorefrontRunner.Initialize(container, registration);
            // Outside ASP.NET (the job command, the tests) there are no views to serve; on Mono even asking
            // HostingEnvironment there swaps in the web configuration, which hides the appSettings.
            if (HttpContext.Current != null)
            {
                HostingEnvironment.RegisterVirtualPathProvider(new StorefrontVirtualPathProvider());
            }
        }

        public void Uninitialize(InitializationEngine context)
        {
            // Nothing to undo: the container and the path provider live as long as the site.
        }
    }
}
