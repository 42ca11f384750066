/*
 * Wires the connector into a StructureMap container and runs a module's staged sets. Initialize
 * must be called on a container before Run or RunModule, which check for the Initialization marker
 * it registers. A run reads the unprocessed sets. For each set it builds a child container holding
 * that ModuleSet and the project's module registrations, and executes the selected steps once per
 * language under a profiling tree. It then records the set if every step was included. The
 * heartbeat receives the current root through its profiling items, and null once the run ends,
 * even on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Prinerio.Storefront.Connector.Bootstrapper;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common.Migration;
using Prinerio.Storefront.Connector.Common.Settings;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Licensing;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Settings;
using StructureMap;

namespace Prinerio.Storefront.Connector
{
    public static class StorefrontRunner
    {
        /// <summary>
        /// Only this module's sets not yet recorded under the module name, by ascending Set with Id
        /// breaking ties.
        /// </summary>
        private const string UnprocessedSetsSql = @"
SELECT s.[Id], s.[Group], s.[Set] FROM [storefront].[ModuleSets] s
WHERE s.[Group] = @ModuleName
AND NOT EXISTS (SELECT 1 FROM [storefront].[ModuleSetProcesses] p WHERE p.[ModuleSetId] = s.[Id] AND p.[ModuleName] = @ModuleName)
ORDER BY s.[Set], s.[Id]";

        /// <summary>
        /// Plain insert with no existence check; RunModule reaches it only for sets that
        /// UnprocessedSetsSql returned.
        /// </summary>
        private const string RecordSetSql =
            "INSERT INTO [storefront].[ModuleSetProcesses] ([ModuleSetId], [ModuleName]) VALUES (@Id, @ModuleName)";

        // The core's services are fallbacks: what the host registered before (settings, staging database) stays.
        public static void Initialize(IContainer container, IProjectDependencyRegistration registration)
        {
            // A second call on the same container returns at once, so the registration passed then
            // is ignored.
            if (IsInitialized(container))
            {
                return;
            }

            container.Configure(x =>
            {
                // The three settings interfaces all default to StorefrontSettings, so its
                // appSettings keys serve all of them unless the host registered its own.
                Fallback<IPipelineSettings, StorefrontSettings>(x);
                Fallback<IChannelConfiguration, StorefrontSettings>(x);
                Fallback<ILanguageInformation, StorefrontSettings>(x);
                Fallback<ICatalogCodeResolver, CodeResolver>(x);
                Fallback<ICategoryCodeResolver, CodeResolver>(x);
                Fallback<IProductCodeResolver, CodeResolver>(x);
                Fallback<IProductKitCodeResolver, CodeResolver>(x);
                Fallback<IVariationCodeResolver, CodeResolver>(x);
                Fallback<IVariationNameFormatter, VariationNameFormatter>(x);
                Fallback<ISerializer, NewtonsoftSerializer>(x);
                // Added rather than made a fallback, so this downloader joins any the host
                // registered instead of giving way to them.
                x.For<IMediaDownloader>().Add<HttpMediaDownloader>();
                Fallback<IMediaStorage, TempFolderMediaStorage>(x);
                Fallback<IContentIdentifierHasher, Sha256ContentIdentifierHasher>(x);
                Fallback<IReportRenderer, TextReportRenderer>(x);
                Fallback<IStatusRendererFactory, StatusRendererFactory>(x);
                Fallback<IStorefrontLoggerFactory, StorefrontLoggerFactory>(x);
                Fallback<IDatabaseStagingSettings, DatabaseStagingSettings>(x);
                Fallback<IConnectionFactory, ConnectionFactory>(x);
                Fallback<IStagingMigrationService, StagingMigrationService>(x);
                // UseIfNone without Singleton: a host registration wins, otherwise MigrationEngine
                // is used under the container's default lifecycle.
                x.For<IMigrationEngine>().UseIfNone<MigrationEngine>();
                // The staging table migration is added alongside any other registered IMigration.
                x.For<IMigration>().Add<StagingTablesMigration>();
                // The marker that IsInitialized looks for; it also carries the project
                // registration to RunModule.
                x.For<Initialization>().Use(new Initialization(registration));
            });
            // The project's global registrations run in a second Configure, after the core's.
            container.Configure(registration.RegisterDependenciesInGlobalContainer);
        }

        public static bool IsInitialized(IContainer container)
        {
            // True once Initialize has registered the Initialization default on this container.
            return container.Model.HasDefaultImplementationFor<Initialization>();
        }

        public static IEnumerable<IProfilingItem> Run(IContainer container, string moduleName, Action<IProfilingItem> heartBeat, ISiteProvider siteProvider, IEnumerable<string> stepNames)
        {
            // The licence is checked first; a LicenseException ends the call before any set is
            // read.
            LicenseClient.EnsureLicensed(siteProvider.GetAllHostnames());
            return RunModule(container, moduleName, heartBeat, stepNames);
        }

        // Behind the licence check: every unprocessed set of the module's group, in [Set] order, each language
        // (default first), each step (those named in stepNames, null = all). A set is recorded once all its steps ran.
        public static IEnumerable<IProfilingItem> RunModule(IContainer container, string moduleName, Action<IProfilingItem> heartBeat, IEnumerable<string> stepNames = null)
        {
            if (!IsInitialized(container))
            {
                throw new StorefrontNotInitializedException();
            }

            // Names must match exactly, case included; with duplicates, the first instance
            // returned wins.
            var module = container.GetAllInstances<StorefrontModule>().FirstOrDefault(m => m.Name == moduleName)
                ?? throw new ArgumentException($"No Storefront module named '{moduleName}' is registered.", nameof(moduleName));
            // stepNames filters but never reorders: steps keep the module's order, and names
            // matching no step are ignored.
            var steps = module.Steps.Where(s => stepNames == null || stepNames.Contains(s.Key)).ToList();
            // The registration kept by Initialize, applied again to each set's child container.
            var registration = container.GetInstance<Initialization>().Registration;
            var settings = container.GetInstance<IDatabaseStagingSettings>();
            var connectionFactory = container.GetInstance<IConnectionFactory>();
            var languageInformation = container.GetInstance<ILanguageInformation>();
            // Default first, then the others with every copy of the default removed, e.g.
            // Languages en, de, fr with default de gives de, en, fr.
            var languages = new[] { languageInformation.DefaultLanguage }
                .Concat(languageInformation.Languages.Where(l => l != languageInformation.DefaultLanguage)).ToList();
            var storeId = container.GetInstance<IChannelConfiguration>().StoreId;
            var parameters = new { ModuleName = moduleName };
            var roots = new List<IProfilingItem>();

            try
            {
                List<ModuleSet> sets;
                using (var connection = connectionFactory.CreateAndOpen(settings.ConnectionString))
                {
                    // All unprocessed sets are read up front, on a connection closed before any
                    // step runs.
                    sets = connection.Query<ModuleSet>(UnprocessedSetsSql, parameters, commandTimeout: settings.CommandTimeout).ToList();
                }

                foreach (var set in sets)
                {
                    // One profiling root per set, e.g. "Catalog set 3", with a child per language
                    // and a grandchild per step.
                    var root = new ProfilingItem($"{moduleName} set {set.Set}", heartBeat);
                    roots.Add(root);
                    // A fresh child container per set, disposed after that set's steps, so the
                    // set's registrations do not reach the next set.
                    using (var moduleContainer = container.CreateChildContainer())
                    {
                        moduleContainer.Configure(x =>
                        {
                            registration.RegisterDependenciesInModuleContainer(new RegistrationContext(x));
                            // Registered as an instance; PipelineStep resolves it to read this
                            // set's documents.
                            x.For<ModuleSet>().Use(set);
                        });

                        foreach (var language in languages)
                        {
                            var context = new ImportContext(language, storeId);
                            var languageItem = root.CreateChild(language);
                            foreach (var step in steps)
                            {
                                // The step is created anew from the module container for every
                                // language, and StorefrontModule sets its StepName.
                                step.Value(moduleContainer).Execute(context, languageItem.CreateChild(step.Key));
                            }
                        }
                    }

                    // Only a run of every step records the set; a filtered run, an empty stepNames
                    // included, leaves it unprocessed so a later full run picks it up.
                    if (steps.Count == module.Steps.Count)
                    {
                        using (var connection = connectionFactory.CreateAndOpen(settings.ConnectionString))
                        {
                            connection.Execute(RecordSetSql, new { set.Id, ModuleName = moduleName }, commandTimeout: settings.CommandTimeout);
                        }
                    }
                }
            }
            finally
            {
                // null tells the heartbeat the run is over, sent whether the run completed or
                // threw.
                heartBeat?.Invoke(null);
            }

            // Reached only on success; after an exception the caller gets the null heartbeat but
            // no roots.
            return roots;
        }

        // Marks an initialized container and keeps the project's registration for the module containers.
        private sealed class Initialization
        {
            public Initialization(IProjectDependencyRegistration registration)
            {
                Registration = registration ?? throw new ArgumentNullException(nameof(registration));
            }

            public IProjectDependencyRegistration Registration { get; }
        }

        /// <summary>
        /// Registers TConcrete as a singleton default only when TPlugin has none yet, e.g. one the
        /// host configured before Initialize.
        /// </summary>
        private static void Fallback<TPlugin, TConcrete>(ConfigurationExpression configuration) where TConcrete : TPlugin
        {
            configuration.For<TPlugin>().UseIfNone<TConcrete>().Singleton();
        }
    }
}
