/*
 * Checks MigrationEngine against a real staging database file, using migrations that each create
 * one table on Up, drop it on Down and log the step. Engine builds a fresh engine each time, so
 * state carried between engines comes only from what the database records. Migrations with the
 * same order share an Id and are recognized as the same migration.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Prinerio.Storefront.Connector.Common.Migration;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Staging
{
    public class MigrationEngineTests : IDisposable
    {
        private readonly StagingDatabase _database = new StagingDatabase();
        private readonly List<string> _log = new List<string>();

        public void Dispose() => _database.Dispose();

        [Fact]
        public void UpAll_runs_the_migrations_in_order_and_later_engines_find_them_migrated()
        {
            // Migrations passed out of order still run by Order. This first engine does all the
            // work logged below.
            Assert.True(Engine(Table(2), Table(1)).UpAll());

            var engine = Engine(Table(1), Table(2));
            // These are read before this engine's UpAll, yet they are already migrated because the
            // first engine recorded both.
            var migrations = engine.GetAllMigrations().ToList();
            // Nothing is left to run, so UpAll succeeds without adding to the log.
            Assert.True(engine.UpAll());
            Assert.Equal(new[] { "up 1", "up 2" }, _log);
            Assert.Equal(new[] { 1, 2 }, migrations.Select(m => m.Order));
            Assert.All(migrations, m => Assert.True(m.Migrated && m.DateUtc.HasValue && !m.MissingFromCode));
        }

        [Fact]
        public void Up_and_Down_keep_to_the_order()
        {
            var engine = Engine(Table(1), Table(2));

            // Up of order 2 is refused while order 1 is not migrated, and Down of 1 is refused
            // while 2 is still up. Refused calls leave no log entry.
            Assert.False(engine.Up(Table(2).Id));
            Assert.True(engine.Up(Table(1).Id));
            Assert.True(engine.Up(Table(2).Id));
            Assert.False(engine.Down(Table(1).Id));
            Assert.True(engine.Down(Table(2).Id));
            Assert.True(engine.Down(Table(1).Id));
            Assert.Equal(new[] { "up 1", "up 2", "down 2", "down 1" }, _log);
            Assert.All(Engine(Table(1), Table(2)).GetAllMigrations(), m => Assert.False(m.Migrated));
        }

        [Fact]
        public void A_failed_migration_stays_unmigrated_and_stops_UpAll()
        {
            // Order 2 tries to create T1, which order 1 already made, so its statement fails.
            var engine = Engine(Table(1), Table(2, "T1"), Table(3));

            Assert.False(engine.UpAll());
            Assert.Equal(new[] { "up 1" }, _log);
            // The failed migration is not recorded, and order 3 is never tried.
            Assert.Equal(new[] { true, false, false }, engine.GetAllMigrations().Select(m => m.Migrated));
        }

        [Fact]
        public void Migrations_recorded_but_not_in_code_are_missing_from_code()
        {
            Engine(Table(1), Table(2)).UpAll();

            // This engine knows only order 1, so order 2 exists only in the database's records.
            var engine = Engine(Table(1));
            var missing = engine.GetAllMigrations().Single(m => m.MissingFromCode);
            Assert.Equal(Table(2).Id, missing.Id);
            // The display name of a migration missing from code comes from what was recorded when
            // it ran.
            Assert.Equal("Table 2", missing.DisplayName);
            Assert.True(missing.Migrated);
            // A migration without code cannot be reverted, and while it stays migrated it also
            // blocks Down of order 1.
            Assert.False(engine.Down(missing.Id));
            Assert.False(engine.Down(Table(1).Id));
        }

        private MigrationEngine Engine(params IMigration[] migrations) =>
            new MigrationEngine(migrations, _database.ConnectionFactory, _database);

        private TableMigration Table(int order, string table = null) => new TableMigration(order, table ?? "T" + order, _log);

        private sealed class TableMigration : IMigration
        {
            private readonly string _table;
            private readonly List<string> _log;

            public TableMigration(int order, string table, List<string> log)
            {
                // The Guid is built from the order alone, so separate instances with the same
                // order share an Id across engines.
                Id = new Guid(order, 0, 0, new byte[8]);
                Order = order;
                _table = table;
                _log = log;
            }

            public Guid Id { get; }
            public int Order { get; }
            public string DisplayName => "Table " + Order;

            public void Up(IDbConnection connection)
            {
                // Logging follows the statement, so a failing CREATE or DROP leaves no entry.
                connection.Execute($"CREATE TABLE [storefront].[{_table}] ([Id] INT NOT NULL)");
                _log.Add("up " + Order);
            }

            public void Down(IDbConnection connection)
            {
                connection.Execute($"DROP TABLE [storefront].[{_table}]");
                _log.Add("down " + Order);
            }
        }
    }
}
