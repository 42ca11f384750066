/*
 * Every run begins with GetAllMigrations, which merges the registered migrations with the rows
 * already recorded. Run checks the ordering rule against that merged list, applies the migration
 * on a new connection, then records or removes its row. A failing migration step is logged and
 * returned as false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using log4net;
using Prinerio.Storefront.Connector.Common.Settings;
using Prinerio.Storefront.Connector.Common.Staging;

namespace Prinerio.Storefront.Connector.Common.Migration
{
    // Runs the registered migrations in Order: Up only after every earlier one, Down only before any later one.
    // Which ran, and when, is kept in [storefront].[Migrations].
    public class MigrationEngine : IMigrationEngine
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(MigrationEngine));

        /// <summary>
        /// Creates the tracking table on first read, so GetAllMigrations works on a database that
        /// has never been migrated.
        /// </summary>
        private const string ReadSql = StagingSchema.CreateSchema + @"
IF OBJECT_ID(N'[storefront].[Migrations]', N'U') IS NULL
BEGIN
    CREATE TABLE [storefront].[Migrations] (
        [Id] UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
        [Order] INT NOT NULL,
        [DisplayName] NVARCHAR(255) NOT NULL,
        [DateUtc] DATETIME NOT NULL)
END
SELECT [Id], [Order], [DisplayName], [DateUtc] FROM [storefront].[Migrations]";

        private readonly IMigration[] _migrations;
        private readonly IConnectionFactory _connectionFactory;
        private readonly IDatabaseStagingSettings _settings;

        public MigrationEngine(IEnumerable<IMigration> migrations, IConnectionFactory connectionFactory, IDatabaseStagingSettings settings)
        {
            _migrations = (migrations ?? throw new ArgumentNullException(nameof(migrations))).ToArray();
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public IEnumerable<MigrationInfo> GetAllMigrations()
        {
            Dictionary<Guid, MigrationInfo> migrated;
            using (var connection = Open())
            {
                migrated = connection.Query<MigrationInfo>(ReadSql, commandTimeout: _settings.CommandTimeout).ToDictionary(m => m.Id);
            }
            // One entry per registered migration; Migrated and DateUtc come from its recorded row,
            // and the date is null without one.
            var inCode = _migrations.Select(m => new MigrationInfo
            {
                Id = m.Id,
                Order = m.Order,
                DisplayName = m.DisplayName,
                Migrated = migrated.ContainsKey(m.Id),
                DateUtc = migrated.TryGetValue(m.Id, out var row) ? row.DateUtc : null
            });
            // Rows without a registered migration are flagged MissingFromCode and counted as
            // migrated, so they block Down of earlier ones and allow Up of later ones.
            var missing = migrated.Values.Where(m => _migrations.All(x => x.Id != m.Id));
            foreach (var m in missing)
            {
                m.Migrated = true;
                m.MissingFromCode = true;
            }
            // OrderBy is stable, so among equal Orders the registered migrations come before the
            // missing ones.
            return inCode.Concat(missing).OrderBy(m => m.Order).ToList();
        }

        /// <summary>
        /// The pending list is fixed first, and each Up rechecks the order against fresh state. All
        /// stops at the first false, so later ones are not tried; with nothing pending it returns
        /// true.
        /// </summary>
        public bool UpAll() => GetAllMigrations().Where(m => !m.Migrated).ToList().All(m => Up(m.Id));

        public bool Up(Guid id) => Run(id, true);

        public bool Down(Guid id) => Run(id, false);

        private bool Run(Guid id, bool up)
        {
            var all = GetAllMigrations().ToList();
            var index = all.FindIndex(m => m.Id == id);
            // For an unknown id index is -1, and for a row missing from code migration is null;
            // both are refused before all[index] is read.
            var migration = _migrations.FirstOrDefault(m => m.Id == id);
            // Example with Orders 1, 2, 3, where 1 and 2 are migrated: Up(3) passes, Down(1) fails
            // because 2 is migrated, and Down(2) passes.
            var allowed = migration != null && (up
                ? !all[index].Migrated && all.Take(index).All(m => m.Migrated)
                : all[index].Migrated && !all.Skip(index + 1).Any(m => m.Migrated));
            if (!allowed)
            {
                return false;
            }
            try
            {
                using (var connection = Open())
                {
                    if (up)
                    {
                        migration.Up(connection);
                        // The row is inserted only after Up returns, so an Up that throws leaves
                        // the migration unrecorded.
                        connection.Execute(
                            "INSERT INTO [storefront].[Migrations] ([Id], [Order], [DisplayName], [DateUtc]) VALUES (@Id, @Order, @DisplayName, GETUTCDATE())",
                            new { migration.Id, migration.Order, migration.DisplayName }, commandTimeout: _settings.CommandTimeout);
                    }
                    else
                    {
                        migration.Down(connection);
                        connection.Execute("DELETE FROM [storefront].[Migrations] WHERE [Id] = @id", new { id }, commandTimeout: _settings.CommandTimeout);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions from the migration or its bookkeeping stop here; the caller only sees
                // false.
                Log.Error($"Migration '{migration.DisplayName}' {(up ? "up" : "down")} failed: {ex.Message}", ex);
                return false;
            }
        }

        private IDbConnection Open() => _connectionFactory.CreateAndOpen(_settings.ConnectionString);
    }
}
