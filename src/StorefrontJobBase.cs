/*
 * Base class for EPiServer scheduled jobs that run one Storefront module through StorefrontRunner
 * and return an HTML report. Execute checks that the runner is initialized, calls InternalExecute,
 * and logs then rethrows any failure. During the run, profiling items go to ProfilingHeartBeat,
 * which creates a status renderer on first use to report progress through OnStatusChanged. The
 * root items that come back are rendered to text, logged in full, and wrapped in pre tags cut to
 * fit a 2000-character limit. Subclasses supply only ModuleName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Licensing;
using Prinerio.Storefront.Connector.Logging;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using log4net;
using StructureMap;
using EPiServer.Scheduler;

namespace Prinerio.Storefront.Connector.Epi
{
    public abstract class StorefrontJobBase : ScheduledJobBase
    {
        /// <summary>
        /// Upper bound for the returned HTML, counting the pre tags and the truncation note.
        /// </summary>
        private const int MaxHtmlReportLength = 2000;

        /// <summary>
        /// Created on the first non-null heartbeat and discarded on a null one, so the next item
        /// gets a new renderer.
        /// </summary>
        private IStatusRenderer _statusRenderer;

        protected abstract string ModuleName { get; }

        public override string Execute()
        {
            var container = ServiceLocator.Current.GetInstance<IContainer>();

            // Throws before anything is logged if the runner is not initialized for this
            // container.
            if (!StorefrontRunner.IsInitialized(container))
            {
                throw new StorefrontNotInitializedException();
            }

            var log = ServiceLocator.Current.GetInstance<IStorefrontLoggerFactory>().ProgressLog;

            try
            {
                return InternalExecute(container);
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
                // Have to rethrow in order for Epi to become aware of exception and set Status.Failed on the job
                throw;
            }
        }

        private string InternalExecute(IContainer container)
        {
            // A subclass returning null or an empty name fails here before the runner starts.
            if (string.IsNullOrEmpty(ModuleName))
            {
                throw new NotSupportedException("ModuleName is invalid");
            }

            var siteDefinitionRepository = ServiceLocator.Current.GetInstance<ISiteDefinitionRepository>();
            var loggerFactory = ServiceLocator.Current.GetInstance<IStorefrontLoggerFactory>();
            ISiteProvider siteProvider = new SiteProvider(siteDefinitionRepository, loggerFactory);

            var reportRoots = StorefrontRunner.Run(container,
                                                   ModuleName,
                                                   ProfilingHeartBeat,
                                                   siteProvider,
                                                   null);

            return RenderReport(reportRoots);
        }

        private void ProfilingHeartBeat(IProfilingItem profilingItem)
        {
            if (profilingItem == null)
            {
                // A null item discards the current renderer.
                _statusRenderer = null;
                return;
            }

            if (_statusRenderer == null)
            {
                var factory = ServiceLocator.Current.GetInstance<IStatusRendererFactory>();
                // The factory gets OnStatusChanged so the renderer can push progress text to the
                // scheduler.
                _statusRenderer = factory.Create(profilingItem, OnStatusChanged);
            }

            _statusRenderer.RenderStatus(profilingItem);
        }

        private string RenderReport(IEnumerable<IProfilingItem> rootItems)
        {
            var writer = new StringWriter();
            var renderer = ServiceLocator.Current.GetInstance<IReportRenderer>();

            // Each root's report is followed by a newline in the shared writer.
            foreach (var root in rootItems)
            {
                renderer.RenderReport(root, writer);
                writer.Write("\n");
            }

            var html = new StringBuilder();
            html.Append("<pre>\n");
            html.Append(writer);
            html.Append("</pre>");

            // Avoids truncation in the Epi UI of the report
            PersistProfilingReport(writer.ToString());

            if (html.Length <= MaxHtmlReportLength)
            {
                return html.ToString();
            }

            var epiTruncateMessage = string.Format("\n\nNOTE: Report has been truncated due to length exceeding the {0}" +
                                                   " character limit of EPiServer.\nPlease refer" +
                                                   " to the log files to view the full report.", MaxHtmlReportLength);

            // The cut leaves room for the note and the closing tag, so the result is exactly
            // MaxHtmlReportLength characters. Example: for a note of 151 characters, cutLength =
            // 2000 - (151 + 6) = 1843, and 1843 + 151 + 6 = 2000.
            var cutLength = MaxHtmlReportLength - (epiTruncateMessage.Length + "</pre>".Length);

            // Removing from cutLength to the end also removes the original closing tag, which is
            // added again below.
            html.Remove(cutLength, html.Length - cutLength);
            html.Append(epiTruncateMessage);
            html.Append("</pre>");

            return html.ToString();
        }

        private void PersistProfilingReport(string report)
        {
            // The full, untruncated report goes to the profiling report log at Info level.
            var log = ServiceLocator.Current.GetInstance<IStorefrontLoggerFactory>().ProfilingReportLog;
            log.Info(report);
        }
    }
}
