/*
 * Admin tool tab that reports row counts from the staging migration tables and offers two
 * maintenance activities on them. Rows and activities are built from the migration service on each
 * call. The activities hand EmptyTables and ClearProcessedTables over as actions. HandleError
 * turns an action's string result or exception into an ActivityResult and writes errors to the
 * progress log taken from the logger factory at construction.
 */
using System;
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Tooling;
using log4net;

namespace Prinerio.Storefront.Connector.Epi.Features.StorefrontTool.Services
{
    public partial class StagingTool : IStorefrontTool
    {
        private readonly IStagingMigrationService _stagingMigrationService;
        private readonly ILog _log;

        public string Tab { get; } = "Staging";

        public StagingTool(IStagingMigrationService stagingMigrationService, IStorefrontLoggerFactory loggerFactory)
        {
            _stagingMigrationService = stagingMigrationService ?? throw new ArgumentNullException(nameof(stagingMigrationService));

            // Both dependencies are required, so a null service or factory fails construction
            // immediately.
            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }
            _log = loggerFactory.ProgressLog;
        }

        public int Priority => 110;
        public string Name => "Staging Tool";
        
        /// <summary>
        /// Has no initializer or setter, so it is always null for this tool.
        /// </summary>
        public string IframeUrl { get; }

        public IEnumerable<string> Headers()
        {
            return new List<string>()
            {
                "Type",
                "Total"
            };
        }

        public IEnumerable<Row> Rows()
        {
            var rows = new List<Row>();
            // A null count result leaves the rows empty, while the Type and Total headers are
            // still returned.
            var stagingMigrationTableCount = _stagingMigrationService.GetCountFromTables();

            if (stagingMigrationTableCount != null)
            {
                rows = new List<Row>()
                {
                    new Row(new List<Column>()
                    {
                        new Column("Staging documents"),
                        new Column(stagingMigrationTableCount.TotalDocuments.ToString())
                    }),
                    new Row(new List<Column>()
                    {
                        new Column("Staging document processed"),
                        new Column(stagingMigrationTableCount.TotalDocumentsProcessed.ToString())
                    }),
                    new Row(new List<Column>()
                    {
                        new Column("Module sets"),
                        new Column(stagingMigrationTableCount.TotalModuleSets.ToString())
                    }),
                    new Row(new List<Column>()
                    {
                        new Column("Module sets processed"),
                        new Column(stagingMigrationTableCount.TotalModuleSetsProcessed.ToString())
                    }),
                };
            }

            return rows;
        }

        public IEnumerable<Activity> Activities()
        {
            // Evaluated once when enumeration starts and shared by both activities, so they are
            // enabled or disabled together.
            var tablesExistCheck = _stagingMigrationService.TablesExistCheck();

            yield return new Activity
            {
                Enabled = tablesExistCheck,
                Id = new Guid("558F63C7-C862-46D9-A175-C7D1B982709A"),
                Name = "Empty tables",
                Icon = "epi-cmsbutton-warning",
                Action = EmptyTables
            };

            yield return new Activity
            {
                Enabled = tablesExistCheck,
                Id = new Guid("C9EA9E6C-6152-44EF-83D8-49048943CCC4"),
                Name = "Clear processed tables",
                Icon = "epi-cmsbutton-warning",
                Action = ClearProcessedTables
            };
        }

        /// <summary>
        /// Result that carries only the "Success" message, the same message HandleError reports
        /// when an activity returns nothing.
        /// </summary>
        public ActivityResult EmptyResult()
        {
            return new ActivityResult { Message = "Success" };
        }

        /// <summary>
        /// Runs the activity and turns a null or empty returned message into "Success". An
        /// exception leaves Message unset, puts the exception's message in Error and logs it.
        /// </summary>
        public ActivityResult HandleError(Func<string> activity)
        {
            var activityResult = new ActivityResult();

            try
            {
                var message = activity();
                activityResult.Message = string.IsNullOrEmpty(message) ? "Success" : message;
            }
            catch (Exception ex)
            {
                activityResult.Error = ex.Message;
                _log.Error(ex.Message, ex);
            }

            return activityResult;
        }
    }
}
