/*
 * Inspects and empties the staging tables. Each call opens a fresh connection through the
 * connection factory, disposes it afterwards, and passes the configured command timeout to every
 * Dapper command.
 */
using System;
using System.Data;
using Dapper;
using Prinerio.Storefront.Connector.Common.Settings;

namespace Prinerio.Storefront.Connector.Common.Staging
{
    public class StagingMigrationService : IStagingMigrationService
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IDatabaseStagingSettings _settings;

        public StagingMigrationService(IConnectionFactory connectionFactory, IDatabaseStagingSettings settings)
        {
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public StagingTableCount GetCountFromTables()
        {
            using (var connection = Open())
            {
                // When any table is missing, the IF emits no result set, so QueryFirstOrDefault
                // returns null. The processed totals use COUNT(DISTINCT) because one document or
                // set can be recorded under several process or module names.
                return connection.QueryFirstOrDefault<StagingTableCount>($@"
IF {StagingSchema.TablesExist}
BEGIN
    SELECT
        (SELECT COUNT(*) FROM [storefront].[StagingDocuments]) AS [TotalDocuments],
        (SELECT COUNT(DISTINCT [StagingId]) FROM [storefront].[StagingDocumentProcesses]) AS [TotalDocumentsProcessed],
        (SELECT COUNT(*) FROM [storefront].[ModuleSets]) AS [TotalModuleSets],
        (SELECT COUNT(DISTINCT [ModuleSetId]) FROM [storefront].[ModuleSetProcesses]) AS [TotalModuleSetsProcessed]
END", commandTimeout: _settings.CommandTimeout);
            }
        }

        public bool TablesExistCheck()
        {
            using (var connection = Open())
            {
                // One SELECT CASE over StagingSchema.TablesExist, true only when all four tables
                // exist.
                return connection.ExecuteScalar<bool>(
                    $"SELECT CASE WHEN {StagingSchema.TablesExist} THEN 1 ELSE 0 END",
                    commandTimeout: _settings.CommandTimeout);
            }
        }

        /// <summary>
        /// Process tables are emptied before the tables whose Id values they hold, in one batch.
        /// DELETE does not reseed IDENTITY, so new rows continue from the last Id.
        /// </summary>
        public void EmptyTables() => Execute(@"
DELETE FROM [storefront].[ModuleSetProcesses]
DELETE FROM [storefront].[ModuleSets]
DELETE FROM [storefront].[StagingDocumentProcesses]
DELETE FROM [storefront].[StagingDocuments]");

        // Forgets what was processed, so the next runs import every staged set again.
        public void ClearProcessedTables() => Execute(@"
DELETE FROM [storefront].[ModuleSetProcesses]
DELETE FROM [storefront].[StagingDocumentProcesses]");

        private void Execute(string sql)
        {
            using (var connection = Open())
            {
                connection.Execute(sql, commandTimeout: _settings.CommandTimeout);
            }
        }

        /// <summary>
        /// Callers dispose the returned connection; every use here is inside a using block.
        /// </summary>
        private IDbConnection Open() => _connectionFactory.CreateAndOpen(_settings.ConnectionString);
    }
}
