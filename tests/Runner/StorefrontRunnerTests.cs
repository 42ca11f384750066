/*
 * Checks StorefrontRunner against a migrated staging database, using a test module whose pipeline
 * sends Store documents through Transformer, Patcher and Writer before the module's step runs.
 * Writer and Step record each call in a shared Journal. The constructor initialises the runner,
 * migrates the database and inserts three module sets and four staging documents. Tests cover
 * licence failures, the order of sets and languages, and which documents and sets are marked
 * processed. They also check the rendered report and running a named step alone. Processed reads
 * the two process tables as [document processes, Catalog set processes].
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Dapper;
using LicenseServerStandIn;
using Prinerio.Storefront.Connector.Bootstrapper;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common.Migration;
using Prinerio.Storefront.Connector.Common.Settings;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Licensing;
using Prinerio.Storefront.Connector.Tests.Staging;
using StructureMap;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Runner
{
    // Module "Catalog": pipeline "Stores" over Store documents, then step "Tree"; languages en,sv and store1 from App.config.
    // In the collection of the job tests, which start the licence server on the same port.
    [Collection("ServiceLocator")]
    public class StorefrontRunnerTests : IDisposable
    {
        /// <summary>
        /// A fresh database for each test, since xUnit makes a new instance per test; Dispose
        /// releases it.
        /// </summary>
        private readonly StagingDatabase _database = new StagingDatabase();
        private readonly Registration _registration = new Registration();
        private readonly Container _container = new Container();

        public StorefrontRunnerTests()
        {
            // Registered before Initialize, so the runner and its migrations use this database.
            _container.Configure(x => x.For<IDatabaseStagingSettings>().Use(_database));
            StorefrontRunner.Initialize(_container, _registration);
            // Creates the storefront tables that the inserts below write to; the test stops here
            // if migration fails.
            Assert.True(_container.GetInstance<IMigrationEngine>().UpAll());
            // Set 2 is staged before set 1; the price document and the Prices set are not the pipeline's.
            _database.Execute("INSERT INTO [storefront].[ModuleSets] ([Group], [Set]) VALUES (@Group, @Set)",
                new[] { new { Group = "Catalog", Set = 2 }, new { Group = "Catalog", Set = 1 }, new { Group = "Prices", Set = 1 } });
            // Inserted in order, so s1, s2a, s2b and the price document get Ids 1 to 4; each Store
            // document's StoreId equals its key.
            _database.Execute("INSERT INTO [storefront].[StagingDocuments] ([Key], [Type], [Group], [Set], [Data]) VALUES (@Key, @Type, N'Catalog', @Set, @Data)",
                new[] { Doc(1, "s1"), Doc(2, "s2a"), Doc(2, "s2b"), Doc(1, "p1", StagingType.PriceSet) });
        }

        public void Dispose() => _database.Dispose();

        [Fact]
        public void Licence_refused_or_unreachable_runs_and_records_nothing()
        {
            // While the server runs, it refuses the hostnames from Sites, and the message lists
            // them.
            using (StartLicenseServer())
            {
                var refused = Assert.Throws<LicenseException>(() => StorefrontRunner.Run(_container, "Catalog", null, new Sites(), null));
                Assert.Contains("Not licensed: shop.example.com, other.example.", refused.Message);
            }

            // Once the server is disposed, the same call cannot reach it.
            var unreachable = Assert.Throws<LicenseException>(() => StorefrontRunner.Run(_container, "Catalog", null, new Sites(), null));
            Assert.Contains("could not be asked", unreachable.Message);
            // Neither failure ran a step or marked anything processed.
            Assert.Empty(_registration.Journal);
            Assert.Equal(new long[] { 0, 0 }, Processed());
        }

        [Fact]
        public void Module_runs_unprocessed_sets_in_order_per_language_and_records_them_once()
        {
            var beats = new List<IProfilingItem>();
            // The callback receives profiling items as the run reports them.
            var roots = StorefrontRunner.RunModule(_container, "Catalog", beats.Add).ToList();

            // Set 1 runs first, although set 2 was inserted first.
            Assert.Equal(new[] { "Catalog set 1", "Catalog set 2" }, roots.Select(x => x.Name));
            // For each set, each language runs the whole pipeline and then Tree; the patcher's
            // upper-casing turns s1 into S1.
            Assert.Equal(new[]
            {
                "en S1", "en Tree set 1 store1", "sv S1", "sv Tree set 1 store1",
                "en S2A", "en S2B", "en Tree set 2 store1", "sv S2A", "sv S2B", "sv Tree set 2 store1"
            }, _registration.Journal);
            // The run ends with a null callback, right after the root of set 2.
            Assert.Null(beats.Last());
            Assert.Same(roots[1], beats[beats.Count - 2]);
            // Documents once per step despite two languages; the price document (Id 4) untouched.
            Assert.Equal(new long[] { 3, 2 }, Processed());
            // Only the pipeline records document processes; none carries another process name.
            Assert.Equal(0, Scalar("SELECT COUNT(*) FROM [storefront].[StagingDocumentProcesses] WHERE [StagingId] = 4 OR NOT [ProcessName] = N'Stores'"));

            // Both sets are now recorded, so a second run finds nothing and the journal stays at
            // ten lines.
            Assert.Empty(StorefrontRunner.RunModule(_container, "Catalog", null));
            Assert.Equal(10, _registration.Journal.Count);
        }

        [Fact]
        public void Report_shows_set_languages_steps_and_stages()
        {
            // Leaves only set 1, so the run returns a single root.
            _database.Execute("DELETE FROM [storefront].[ModuleSets] WHERE [Set] = 2");
            var writer = new StringWriter();

            new TextReportRenderer().RenderReport(StorefrontRunner.RunModule(_container, "Catalog", null).Single(), writer);

            // With one document, each stage handles 1 item and Stores sums them to 3. Tree adds 1,
            // so each language has 4 and the set has 8. Timestamps are masked to T below.
            var language = "    Stores: 3 items, 3 affected rows, T\n" +
                           "      Transformer: 1 items, 1 affected rows, T\n" +
                           "      Patcher: 1 items, 1 affected rows, T\n" +
                           "      Writer: 1 items, 1 affected rows, T\n" +
                           "    Tree: 1 items, 1 affected rows, T\n";
            Assert.Equal("Catalog set 1: 8 items, 8 affected rows, T\n" +
                         "  en: 4 items, 4 affected rows, T\n" + language +
                         "  sv: 4 items, 4 affected rows, T\n" + language,
                Regex.Replace(writer.ToString(), @"\d\d:\d\d:\d\d\.\d{3}", "T"));
        }

        [Fact]
        public void Named_steps_run_alone_and_leave_the_sets_for_a_full_run()
        {
            // Only Tree runs, and no document or set is marked processed.
            StorefrontRunner.RunModule(_container, "Catalog", null, new[] { "Tree" });
            Assert.All(_registration.Journal, x => Assert.Contains("Tree", x));
            Assert.Equal(new long[] { 0, 0 }, Processed());

            // So a full run afterwards still processes both sets.
            StorefrontRunner.RunModule(_container, "Catalog", null);
            Assert.Equal(new long[] { 3, 2 }, Processed());

            // No module is registered as "Media".
            Assert.Throws<ArgumentException>(() => StorefrontRunner.RunModule(_container, "Media", null));
            // A fresh container was never passed to Initialize.
            Assert.False(StorefrontRunner.IsInitialized(new Container()));
            Assert.Throws<StorefrontNotInitializedException>(() => StorefrontRunner.RunModule(new Container(), "Catalog", null));
        }

        private static object Doc(int set, string id, StagingType type = StagingType.Store) =>
            new { Key = id, Type = type, Set = set, Data = "{\"StoreId\":\"" + id + "\"}" };

        /// <summary>
        /// Document processes across all modules, then set processes of Catalog only.
        /// </summary>
        private long[] Processed() => new[]
        {
            Scalar("SELECT COUNT(*) FROM [storefront].[StagingDocumentProcesses]"),
            Scalar("SELECT COUNT(*) FROM [storefront].[ModuleSetProcesses] WHERE [ModuleName] = N'Catalog'")
        };

        private long Scalar(string sql)
        {
            // A new connection for each query, closed by the using block.
            using (var connection = _database.ConnectionFactory.CreateAndOpen(_database.ConnectionString))
            {
                return connection.ExecuteScalar<long>(sql);
            }
        }

        // App.config fixes the port; another test run may hold it a moment.
        private static IDisposable StartLicenseServer()
        {
            // Retries while attempt is under 50, sleeping 100 ms each time, so about 5 seconds in
            // all; the 51st failure is rethrown.
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    return LicenseServer.Start(ConfigurationManager.AppSettings["Storefront:LicenseServerUrl"]);
                }
                catch (Exception) when (attempt < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public class Registration : IProjectDependencyRegistration
        {
            /// <summary>
            /// One journal per Registration, and so one per test.
            /// </summary>
            public Journal Journal { get; } = new Journal();

            public void RegisterDependenciesInGlobalContainer(ConfigurationExpression configuration)
            {
                // The stage types are given as Transformer, Writer, Patcher, yet the journal holds
                // upper-cased targets, so the Patcher runs before the Writer.
                configuration.For<StorefrontModule>().Add(new StorefrontModule("Catalog")
                    .AddPipeline<StoreDto, string>("Stores", StagingType.Store, typeof(Transformer), typeof(Writer), typeof(Patcher))
                    .AddStep<Step>("Tree"));
            }

            // The journal reaches the steps only through the module container.
            public void RegisterDependenciesInModuleContainer(RegistrationContext context)
            {
                context.ConfigurationExpression.For<Journal>().Use(Journal);
            }
        }

        public class Journal : List<string>
        {
        }

        public class Transformer : ITransformer<StoreDto, string>
        {
            /// <summary>
            /// Maps each store to its StoreId, with each item monitored as one step.
            /// </summary>
            public IEnumerable<TransformedItem<StoreDto, string>> Transform(ImportContext context, IEnumerable<StoreDto> items, IRuntimeProfilingItem profilingItem) =>
                items.Select(x => profilingItem.MonitorStep(() => TransformedItem.Create(x, x.StoreId)));
        }

        public class Patcher : IPatcher<StoreDto, string>
        {
            /// <summary>
            /// Upper-cases the target; for example, s2a becomes S2A.
            /// </summary>
            public IEnumerable<TransformedItem<StoreDto, string>> Patch(ImportContext context, IEnumerable<TransformedItem<StoreDto, string>> transformedItems, IRuntimeProfilingItem profilingItem) =>
                transformedItems.Select(x => profilingItem.MonitorStep(() => TransformedItem.Create(x.Source, x.Target.ToUpperInvariant())));
        }

        public class Writer : IWriter<StoreDto, string>
        {
            private readonly Journal _journal;

            public Writer(Journal journal) => _journal = journal;

            public IEnumerable<TransformedItem<StoreDto, string>> Write(ImportContext context, IEnumerable<TransformedItem<StoreDto, string>> transformedItems, IRuntimeProfilingItem profilingItem) =>
                transformedItems.Select(x => profilingItem.MonitorStep(() =>
                {
                    // One line per language and item, for example "en S1".
                    _journal.Add(context.Language + " " + x.Target);
                    return x;
                }));
        }

        public class Step : IImportStep
        {
            private readonly Journal _journal;
            /// <summary>
            /// The set being run, resolved from the container; the journal shows its number.
            /// </summary>
            private readonly ModuleSet _set;

            public Step(Journal journal, ModuleSet set)
            {
                _journal = journal;
                _set = set;
            }

            /// <summary>
            /// Set by the runner to the name given in AddStep, which is "Tree" here.
            /// </summary>
            public string StepName { get; set; }

            public void Execute(ImportContext context, IRuntimeProfilingItem profilingItem) =>
                profilingItem.MonitorStep(() => _journal.Add($"{context.Language} {StepName} set {_set.Set} {context.StoreId}"));
        }

        private class Sites : ISiteProvider
        {
            /// <summary>
            /// Both hostnames appear in the refusal message.
            /// </summary>
            public IEnumerable<string> GetAllSites() => GetAllHostnames();

            public IList<string> GetAllHostnames() => new[] { "shop.example.com", "other.example" };
        }
    }
}
