/*
 * Read-only SQL queries over the staging tables that feed the visualizer pages. They run through
 * Dapper on connections opened from the staging connection string, with the configured command
 * timeout. Each method opens its own connection and disposes it on return. Dapper buffers results
 * by default, so the returned lists can still be used after the connection closes. Every query
 * sits inside an IF OBJECT_ID check, so nothing is selected when the documents table does not
 * exist.
 */
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Settings;
using Prinerio.Storefront.Connector.Epi.Features.StorefrontVisualizer.Models;
using Dapper;

namespace Prinerio.Storefront.Connector.Epi.Features.StorefrontVisualizer.Services
{
    public class StagingVisualizerFactory : IStagingVisualizerFactory
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IDatabaseStagingSettings _databaseStagingSettings;

        public StagingVisualizerFactory(IConnectionFactory connectionFactory, IDatabaseStagingSettings databaseStagingSettings)
        {
            _connectionFactory = connectionFactory;
            _databaseStagingSettings = databaseStagingSettings;
        }

        public IEnumerable<DocumentSummaryViewModel> Search(int? type = null, string query = "", int take = 15)
        {
            // The constant-true clause lets each optional filter be appended with AND without
            // tracking whether it comes first.
            var where = new List<string> {"WHERE 1 = 1"};

            if (type.HasValue)
            {
                where.Add("[Type] = @Type");
            }
            if (!string.IsNullOrEmpty(query))
            {
                where.Add("([Key] LIKE @Query OR [Data] LIKE @Query)");
            }

            // With type 3 and query "abc" this gives "WHERE 1 = 1 AND [Type] = @Type AND ([Key]
            // LIKE @Query OR [Data] LIKE @Query)"; with neither filter it gives just "WHERE 1 =
            // 1". Only these fixed fragments are interpolated into the SQL, and the values travel
            // as parameters.
            var sqlWhere = string.Join(" AND ", where);

            using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
            {
                // Query is wrapped in % for a substring match, so any % or _ in the input still
                // acts as a LIKE wildcard; parameters that the SQL does not reference are sent but
                // ignored.
                return connection.Query<DocumentSummaryViewModel>(
                $@"
IF OBJECT_ID(N'[storefront].[StagingDocuments]', N'U') IS NOT NULL
BEGIN
    SELECT TOP (@Take)
        [Id],
        [Key],
        [Type] AS [StagingType],
        [Group],
        [Set],
        [CreatedUtc] AS [DateCreatedUtc],
        DATALENGTH([Data]) AS [Size]
    FROM
        [storefront].[StagingDocuments]
        {sqlWhere}
    ORDER BY
        [Id] DESC
END",
                new { Take = take, Type = type, Query = "%" + query + "%" },
                commandTimeout: _databaseStagingSettings.CommandTimeout);
            }
        }

        public IEnumerable<int> StagingTypes()
        {
            using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
            {
                // Returns distinct values only; the controller merges them with the enum to build
                // the type list.
                return connection.Query<int>(
                @"
IF OBJECT_ID(N'[storefront].[StagingDocuments]', N'U') IS NOT NULL
BEGIN
    SELECT
        DISTINCT [TYPE]
    FROM
        [storefront].[StagingDocuments]
END",
                commandTimeout: _databaseStagingSettings.CommandTimeout);
            }
        }

        public IEnumerable<DocumentSummaryViewModel> DocumentOverview(int take)
        {
            using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
            {
                // Same columns as Search but without filters, newest ids first.
                return connection.Query<DocumentSummaryViewModel>(
                $@"
IF OBJECT_ID(N'[storefront].[StagingDocuments]', N'U') IS NOT NULL
BEGIN
    SELECT TOP (@Take)
        [Id],
        [Key],
        [Type] AS [StagingType],
        [Group],
        [Set],
        [CreatedUtc] AS [DateCreatedUtc],
        DATALENGTH([Data]) AS [Size]
    FROM
        [storefront].[StagingDocuments]
    ORDER BY
        [Id] DESC
END",
                new { Take = take },
                commandTimeout: _databaseStagingSettings.CommandTimeout);
            }
        }

        public IEnumerable<OverviewSetViewModel> SetOverview(int take)
        {
            using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
            {
                // Groups by group and set. TOP applies after grouping and ordering, so the sets
                // whose first document is newest come first, with ties broken by group ascending
                // and then set descending.
                return connection.Query<OverviewSetViewModel>(
                $@"
IF OBJECT_ID(N'[storefront].[StagingDocuments]', N'U') IS NOT NULL
BEGIN
    SELECT TOP (@Take)
        [Group],
        [Set],
        COUNT(*) AS [Documents],
        MIN(CreatedUtc) AS [MinDate],
        MAX(CreatedUtc) AS [MaxDate]
    FROM
        [storefront].[StagingDocuments]
    GROUP BY
        [Group],
        [Set]
    ORDER BY
        MIN(CreatedUtc) DESC,
        [Group] ASC,
        [Set] DESC
END",
                new { Take = take },
                commandTimeout: _databaseStagingSettings.CommandTimeout);
            }
        }

        public SetViewModel SetSummary(string group, int set)
        {
            using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
            {
                // One row per staging type within the given group and set, ordered by type; an
                // unknown group or set gives no rows but still yields a SetViewModel.
                var setRecordViewModels = connection.Query<SetRecordViewModel>(
                $@"
IF OBJECT_ID(N'[storefront].[StagingDocuments]', N'U') IS NOT NULL
BEGIN
    SELECT
        [Type],
        COUNT(*) AS [Documents],
        MIN(CreatedUtc) AS [MinDate],
        MAX(CreatedUtc) AS [MaxDate]
    FROM
        [storefront].[StagingDocuments]
    WHERE
        [Group] = @group and
        [Set] = @set
    GROUP BY
        [Type]
    ORDER BY
        [Type]
END",
                new { group, set },
                commandTimeout: _databaseStagingSettings.CommandTimeout);

                return new SetViewModel
                {
                    Group = group,
                    Set = set,
                    Records = setRecordViewModels
                };
            }
        }

        public DocumentViewModel DocumentSummary(int id)
        {
            using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
            {
                // Two result sets in one round trip: first the document row, then the names of the
                // processes recorded for it, sorted by name.
                var reader =
                    connection.QueryMultiple(
                        @"
IF OBJECT_ID(N'[storefront].[StagingDocuments]', N'U') IS NOT NULL
BEGIN
    SELECT
        [Id],
        [Key],
        [Type] AS [StagingType],
        [Group],
        [Set],
        [CreatedUtc] AS [DateCreatedUtc],
        [Data]
    FROM
        [storefront].[StagingDocuments]
    WHERE
        [Id] = @id

    SELECT
        [ProcessName]
    FROM
        [storefront].[StagingDocumentProcesses]
    WHERE
        [StagingId] = @id ORDER BY [ProcessName]
END",
new { id },
commandTimeout: _databaseStagingSettings.CommandTimeout);

                // SingleOrDefault throws if more than one row shares the id and gives null when
                // none does.
                var result = reader.Read<DocumentViewModel>().SingleOrDefault();
                if (result == null)
                {
                    // Returns before reading the process names, so callers get null rather than a
                    // partial document.
                    return null;
                }

                result.ProcessedBy = reader.Read<string>().ToArray();
                return result;
            }
        }
    }
}
