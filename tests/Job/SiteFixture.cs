using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Migration;
using Prinerio.Storefront.Connector.Common.Settings;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Epi;
using Prinerio.Storefront.Connector.Tests.Staging;
using Prinerio.Storefront.Example;
using StructureMap;

namespace Prinerio.Storefront.Connector.Tests.Job
{
    // The site as Global.asax starts it (container, ServiceLocator, initialization module) on a temp staging database
    // with its tables; stages documents for the module "Catalog" and runs it behind the licence.
    // It sets the static ServiceLocator: its users go in [Collection("ServiceLocator")].
    internal sealed class SiteFixture : IDisposable
    {
        public SiteFixture()
        {
            // The container comes from the site's own code, and only the staging settings are
            // swapped for the temp database.
            Container = MvcApplication.CreateContainer();
            // Configured before initialization and migration, so both use the temp database.
            Container.Configure(x => x.For<IDatabaseStagingSettings>().Use(Database));
            new StorefrontInitialization().Initialize(new InitializationEngine(ServiceLocator.Current));
            // UpAll returns false on failure. Stage writes to these tables, so no test can run
            // without them.
            if (!Container.GetInstance<IMigrationEngine>().UpAll())
            {
                throw new InvalidOperationException("The staging tables could not be created.");
            }
        }

        /// <summary>
        /// Property initializers run before the constructor body, so Database already exists when
        /// it is used above.
        /// </summary>
        public StagingDatabase Database { get; } = new StagingDatabase();

        public IContainer Container { get; }

        // document: a DTO (serialized as the exporter writes it) or JSON text. The set is staged complete.
        public void Stage(StagingType type, object document, int set = 1)
        {
            // Key is the staging type's name. A string document is stored unchanged, and any other
            // object is serialized.
            var row = new { Key = type.ToString(), Type = (int)type, Set = set, Data = document as string ?? new NewtonsoftSerializer().Serialize(document) };
            Database.Execute("INSERT INTO [storefront].[StagingDocuments] ([Key], [Type], [Group], [Set], [Data]) VALUES (@Key, @Type, N'Catalog', @Set, @Data)", row);
            // Inserted only if absent, because several documents of one set share a single
            // ModuleSets row.
            Database.Execute("INSERT INTO [storefront].[ModuleSets] ([Group], [Set]) SELECT N'Catalog', @Set WHERE NOT EXISTS " +
                             "(SELECT 1 FROM [storefront].[ModuleSets] WHERE [Group] = N'Catalog' AND [Set] = @Set)", row);
        }

        /// <summary>
        /// With no step names, null is passed and the whole module runs.
        /// </summary>
        public IList<IProfilingItem> RunModule(params string[] stepNames) =>
            StorefrontRunner.RunModule(Container, SiteDependencyRegistration.CatalogModuleName, null, stepNames.Length == 0 ? null : stepNames).ToList();

        public void Dispose() => Database.Dispose();
    }
}
