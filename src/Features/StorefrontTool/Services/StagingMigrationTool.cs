/*
 * Presents the staging migration service as a storefront tool with a fixed name and priority.
 * Output turns the service's table counts into labelled rows. Activities offers three table
 * actions, enabled or disabled by whether the staging tables exist. HandleError runs an action,
 * turns its result into an ActivityResult and logs any exception to the progress log.
 */
using System;
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Tooling;
using log4net;

namespace Prinerio.Storefront.Connector.Epi.Features.StorefrontTool.Services
{
    public partial class StagingMigrationTool : IStorefrontTool
    {
        private readonly IStagingMigrationService _stagingMigrationService;
        private readonly ILog _log;

        public StagingMigrationTool(IStagingMigrationService stagingMigrationService, IStorefrontLoggerFactory loggerFactory)
        {
            _stagingMigrationService = stagingMigrationService ??
                                       throw new ArgumentNullException(nameof(stagingMigrationService));
            // The factory is checked separately because its ProgressLog is read straight away
            // rather than stored.
            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }
            _log = loggerFactory.ProgressLog;
        }

        public int Priority => 110;
        public string Name => "Staging Migration Tool";

        /// <summary>
        /// Both branches return a dictionary, so callers get an empty one rather than null when the
        /// service returns no counts.
        /// </summary>
        public Dictionary<string, string> Output()
        {
            var data = _stagingMigrationService.GetCountFromTables();
            if (data != null)
            {
                return new Dictionary<string, string>()
                {
                    { "Staging documents", data.TotalDocuments.ToString() },
                    { "Staging document processed", data.TotalDocumentsProcessed.ToString() },
                    { "Module sets", data.TotalModuleSets.ToString() },
                    { "Module sets processed", data.TotalModuleSetsProcessed.ToString() }
                };
            }

            return new Dictionary<string, string>();
        }

        public IEnumerable<Activity> Activities()
        {
            // The existence check runs once per enumeration, so all three activities share one
            // value. "Create tables" is enabled exactly when the other two are disabled.
            bool tablesExistCheck = _stagingMigrationService.TablesExistCheck();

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
            yield return new Activity
            {
                Enabled = !tablesExistCheck,
                Id = new Guid("0EDD69DF-8443-4A95-8DE7-E5A59892CBD8"),
                Name = "Create tables",
                Icon = "epi-cmsButton-Add",
                Action = CreateTables
            };
        }

        /// <summary>
        /// A null or empty message becomes "Success", while a message such as "3 rows removed" is
        /// kept. On an exception, Error gets its message and Message stays unset.
        /// </summary>
        public ActivityResult HandleError(Func<string> activity)
        {
            var result = new ActivityResult();
            try
            {
                var message = activity();
                result.Message = string.IsNullOrEmpty(message) ? "Success" : message;
            }
            catch (Exception e)
            {
                result.Error = e.Message;
                _log.Error(e.Message, e);
            }

            return result;
        }
    }
}
