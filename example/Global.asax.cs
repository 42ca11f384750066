using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using EPiServer;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using Prinerio.Storefront.Connector.Bootstrapper;
using Prinerio.Storefront.Connector.Epi;
using Prinerio.Storefront.Example.Controllers;
using StructureMap;

namespace Prinerio.Storefront.Example
{
    // Does EPiServer's part at site start-up: the container with the stand-in's services and the site definition,
    // the ServiceLocator, the add-on's initialization module, the default route.
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            log4net.Config.XmlConfigurator.Configure();
            CreateContainer();
            new StorefrontInitialization().Initialize(new InitializationEngine(ServiceLocator.Current));
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "StorefrontTool", action = "Index", id = UrlParameter.Optional });
        }

        protected void Application_PostAuthenticateRequest(object sender, EventArgs e)
        {
            SignInController.SetPrincipal(Context);
        }

        // The container as EPiServer builds it before the initialization modules run (the tests share it).
        public static IContainer CreateContainer()
        {
            var container = new Container(c =>
            {
                c.AddRegistry<EPiServerStandInRegistry>();
                c.For<IProjectDependencyRegistration>().Use<SiteDependencyRegistration>();
            });

            var site = new SiteDefinition { Name = "Example", GlobalAssetsRoot = container.GetInstance<InMemoryContentRepository>().GlobalAssetsLink };
            site.Hosts.Add(new HostDefinition { Name = "localhost" });
            site.Hosts.Add(new HostDefinition { Name = "127.0.0.1" });
            container.GetInstance<SiteDefinitionRepository>().Save(site);

            ServiceLocator.SetLocator(new StructureMapServiceLocator(container));
            return container;
        }
    }
}
