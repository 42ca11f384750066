/*
 * Tests the catalog import job on a site built by SiteFixture: failure before initialization,
 * refusal by a loopback licence server, and the HTML the job makes from a module run's profiling
 * report. The job's non-public base-class methods are reached by reflection. RenderReport turns
 * profiling roots into HTML and logs the plain report. ProfilingHeartBeat is bound as the per-item
 * callback of a run. Loggers get fresh memory appenders so that the tests can read what was
 * logged.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Threading;
using Dapper;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using LicenseServerStandIn;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Licensing;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Example;
using Prinerio.Storefront.Example.Jobs;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Job
{
    // The site's "Catalog" job on the site's start; behind the licence, its report of a module run.
    [Collection("ServiceLocator")]
    public class CatalogImportJobTests : IDisposable
    {
        /// <summary>
        /// It is appended after the cut, counts toward the 2000 characters, and ends with the
        /// closing pre tag.
        /// </summary>
        private const string Note = "\n\nNOTE: Report has been truncated due to length exceeding the 2000 character limit of EPiServer.\n" +
                                    "Please refer to the log files to view the full report.</pre>";
        /// <summary>
        /// xunit makes a new instance per test, so each test gets its own site and staging
        /// database, dropped in Dispose.
        /// </summary>
        private readonly SiteFixture _site = new SiteFixture();

        public void Dispose() => _site.Dispose();

        [Fact]
        public void Execute_before_the_runner_is_initialized_fails()
        {
            // Only the container is built; unlike SiteFixture, the initialization module is not
            // run, so Execute must throw.
            MvcApplication.CreateContainer();

            Assert.Throws<StorefrontNotInitializedException>(() => new CatalogImportJob().Execute());
        }

        [Fact]
        public void Execute_refused_by_the_licence_server_fails_logs_and_imports_nothing()
        {
            _site.Stage(StagingType.Store, new StoreDto { StoreId = "store1" });
            var progress = Capture(StorefrontLoggerFactory.ProgressLoggerName);

            // The server runs only inside the using block; its refusal names the host and address
            // it checked.
            using (StartLicenseServer())
            {
                var refused = Assert.Throws<LicenseException>(() => new CatalogImportJob().Execute());
                Assert.Contains("Not licensed: localhost, 127.0.0.1.", refused.Message);
            }

            Assert.Contains(progress.GetEvents(), x => x.Level == Level.Error && x.RenderedMessage.Contains("LicenseException"));
            // No process rows and no catalog: the refusal comes before any staged document is
            // handled.
            Assert.Equal(0, Count("StagingDocumentProcesses") + Count("ModuleSetProcesses"));
            Assert.Empty(Catalogs());
        }

        [Fact]
        public void Module_run_reports_status_lines_and_a_long_report_cut_at_2000_characters_with_the_note_and_logged_whole()
        {
            _site.Stage(StagingType.Store, new StoreDto { StoreId = "store1" });
            var job = new CatalogImportJob();
            var statuses = new List<string>();
            job.StatusChanged += statuses.Add;
            // The non-public ProfilingHeartBeat is bound to this job by reflection; passing it to
            // RunModule is what feeds StatusChanged during the run.
            var heartBeat = (Action<IProfilingItem>)Delegate.CreateDelegate(typeof(Action<IProfilingItem>), job, Method("ProfilingHeartBeat"));

            var html = Render(job, StorefrontRunner.RunModule(_site.Container, "Catalog", heartBeat), out var report);

            Assert.Equal("store1", Catalogs().Single().Name);
            Assert.Contains(statuses, x => x.StartsWith("Catalog set 1 > en > Catalog > CatalogWriter: 1 items"));
            // This run's report is longer than 2000 characters, so the HTML is cut to exactly 2000
            // including the note, while the logged report stays whole down to its last "sv" lines.
            Assert.Equal(2000, html.Length);
            Assert.EndsWith(Note, html);
            // The argument order is reversed on purpose: the cut HTML without the note must be a
            // prefix of "<pre>\n" plus the full report.
            Assert.StartsWith(html.Substring(0, html.Length - Note.Length), "<pre>\n" + report);
            Assert.Contains("  sv: ", report);
            Assert.Contains("    Related products: 0 items", report.Substring(report.LastIndexOf("  sv: ")));
        }

        [Fact]
        public void A_short_report_is_whole_in_pre()
        {
            _site.Stage(StagingType.Store, new StoreDto { StoreId = "store1" });

            var html = Render(new CatalogImportJob(), _site.RunModule("Catalog"), out var report);

            Assert.StartsWith("Catalog set 1: 6 items", report);
            // A report under the limit is wrapped in pre tags without a cut or a note.
            Assert.Equal("<pre>\n" + report + "</pre>", html);
        }

        private static string Render(CatalogImportJob job, IEnumerable<IProfilingItem> roots, out string report)
        {
            // The appender is attached just before RenderReport runs, so the single logged event
            // is this report.
            var log = Capture(StorefrontLoggerFactory.ProfilingReportLoggerName);
            var html = (string)Method("RenderReport").Invoke(job, new object[] { roots });
            report = log.GetEvents().Single().RenderedMessage;
            return html;
        }

        /// <summary>
        /// Both methods are non-public instance methods declared on the job's base type; a wrong
        /// name yields null.
        /// </summary>
        private static MethodInfo Method(string name) => typeof(CatalogImportJob).BaseType.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance);

        // A fresh appender on the logger (the repository enabled, as the site's log4net configuration does).
        private static MemoryAppender Capture(string loggerName)
        {
            var hierarchy = (Hierarchy)LogManager.GetRepository(typeof(StorefrontLoggerFactory).Assembly);
            var logger = (Logger)hierarchy.GetLogger(loggerName);
            var appender = new MemoryAppender();
            // Dropping the other appenders leaves only this one, so GetEvents holds just the
            // events logged after this call.
            logger.RemoveAllAppenders();
            logger.AddAppender(appender);
            logger.Level = Level.Info;
            hierarchy.Configured = true;
            return appender;
        }

        private IEnumerable<CatalogContent> Catalogs()
        {
            var repository = _site.Container.GetInstance<InMemoryContentRepository>();
            return repository.GetChildren<CatalogContent>(repository.CatalogRootLink, null);
        }

        private long Count(string table)
        {
            using (var connection = _site.Database.ConnectionFactory.CreateAndOpen(_site.Database.ConnectionString))
            {
                return connection.ExecuteScalar<long>($"SELECT COUNT(*) FROM [storefront].[{table}]");
            }
        }

        // App.config fixes the port; another test may hold it a moment.
        private static IDisposable StartLicenseServer()
        {
            // Up to 51 tries, 100 ms apart, about five seconds in all; the last failure is not
            // caught and propagates.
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
    }
}
