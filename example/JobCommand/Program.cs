using System;
using System.IO;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using Prinerio.Storefront.Connector.Epi;
using Prinerio.Storefront.Example.Jobs;

namespace Prinerio.Storefront.Example.JobCommand
{
    // Runs the site's "Catalog" job as EPiServer's scheduler would, in the site (run it from example/): the site's
    // base directory, bin/ and Web.config, its start (container, ServiceLocator, initialization module), then Execute.
    // Prints the status lines and what Execute returns (exit code 0), or the error it fails with (exit code 1).
    public static class Program
    {
        private const string SiteDomain = "Example site";

        public static int Main(string[] args)
        {
            if (AppDomain.CurrentDomain.FriendlyName != SiteDomain)
            {
                var site = Environment.CurrentDirectory;
                var setup = new AppDomainSetup { ApplicationBase = site, PrivateBinPath = "bin", ConfigurationFile = Path.Combine(site, "Web.config") };
                return AppDomain.CreateDomain(SiteDomain, null, setup).ExecuteAssembly(typeof(Program).Assembly.Location, args);
            }

            log4net.Config.XmlConfigurator.Configure();
            MvcApplication.CreateContainer();
            new StorefrontInitialization().Initialize(new InitializationEngine(ServiceLocator.Current));

            var job = new CatalogImportJob();
            job.StatusChanged += status => Console.WriteLine("Status: " + status);
            try
            {
                Console.WriteLine(job.Execute());
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("The job failed: " + e.GetType().FullName + ": " + e.Message);
                return 1;
            }
        }
    }
}
