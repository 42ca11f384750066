/*
 * Shows the migration engine as a tool tab, with one table row per migration and an Up all action.
 * Each row has Up and Down activities whose Action calls the engine with the migration Id, passed
 * as CustomData. Their Enabled flags keep the order: a migration can go up only after the one
 * before it is done, and down only while no later migration is done. Each action reports Success
 * or Failed as its message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Migration;
using Prinerio.Storefront.Connector.Tooling;
using Column = Prinerio.Storefront.Connector.Tooling.Column;
using Row = Prinerio.Storefront.Connector.Tooling.Row;

namespace Prinerio.Storefront.Connector.Epi.Features.StorefrontTool.Services
{
    public class MigrationTool : IStorefrontTool
    {
        private readonly IMigrationEngine _migrationEngine;

        public string Name { get; } = "Migration";
        public int Priority { get; } = 100;
        public string Tab { get; } = "Migration";

        public MigrationTool(IMigrationEngine migrationEngine)
        {
            _migrationEngine = migrationEngine;
        }

        public string IframeUrl { get; }

        public Dictionary<string, string> Output()
        {
            return new Dictionary<string, string>();
        }

        public IEnumerable<string> Headers()
        {
            // Six headers, one for each of the six columns every row adds below.
            return new List<string> { "Order", "Display name", "Date migrated", "Migrated", "Up", "Down" };
        }

        public IEnumerable<Row> Rows()
        {
            var rows = new List<Row>();
            // Turned into an array so the neighbour checks below can index by position; the
            // previous and later migrations are judged by this order.
            var migrations = _migrationEngine.GetAllMigrations().ToArray();

            for (var i = 0; i < migrations.Length; i++)
            {
                var migration = migrations[i];

                // The first migration has no predecessor, so it counts as preceded by a done one.
                // Example with states Done, Waiting, Waiting: only row 1's Down and row 2's Up are
                // enabled. Row 3's Up stays disabled because row 2 is not done.
                var previousMigrationIsMigrated = i <= 0 || migrations[i - 1].Migrated;
                var nextMigrationIsNotMigrated = !migrations.Skip(i + 1).Any(x => x.Migrated);
                // Missing from code takes precedence over the Done or Waiting text.
                var migratedAsString = migration.MissingFromCode ? "Missing from code" : migration.Migrated ? "Done" : "Waiting";
                // Every row's Up activity has the same fixed Id, and every Down activity shares
                // another. The controller takes the first activity with that Id, so only
                // CustomData identifies the migration.
                rows.Add(new Row(new List<Column>
                {
                    new Column(migration.Order.ToString()),
                    new Column(migration.DisplayName),
                    new Column(migration.DateUtc.ToString()),
                    new Column(migratedAsString),
                    new Column(new Activity
                    {
                        Id = new Guid("DE35FFB4-8ED5-4235-B0DF-0A06F512087A"),
                        Name = "Up",
                        Icon = "epi-cmsButton-Add",
                        Enabled = !migration.Migrated && previousMigrationIsMigrated,
                        Action = MigrateUp,
                        CustomData = migration.Id.ToString()
                    }),
                    new Column(new Activity
                    {
                        Id = new Guid("1C040C0B-FACE-4FD8-AB2F-D71117CAE74B"),
                        Name = "Down",
                        Icon = "epi-cmsButton-warning",
                        Enabled = migration.Migrated && nextMigrationIsNotMigrated,
                        Action = MigrateDown,
                        CustomData = migration.Id.ToString()
                    })
                }));

            }
            return rows;
        }

        public IEnumerable<Activity> Activities()
        {
            // Up all is enabled while at least one migration is not migrated.
            var hasNewMigrations = _migrationEngine.GetAllMigrations().Any(x => !x.Migrated);

            return new List<Activity>
            {
                new Activity
                {
                    Id = new Guid("19B3FDE6-13C2-49A4-8861-1CA1A6D41107"),
                    Name = "Up all",
                    Icon = "epi-cmsButton-Add",
                    Enabled = hasNewMigrations,
                    Action = MigrateAll
                }
            };
        }

        public ActivityResult MigrateAll(string customData)
        {
            // customData is not used by this action.
            var result = _migrationEngine.UpAll();
            return new ActivityResult
            {
                Message = result ? "Success" : "Failed"
            };
        }

        public ActivityResult MigrateUp(string customData)
        {
            // Guid.Parse throws FormatException if the posted custom data is not a Guid.
            var result = _migrationEngine.Up(Guid.Parse(customData));
            return new ActivityResult
            {
                Message = result ? "Success" : "Failed"
            };
        }

        public ActivityResult MigrateDown(string customData)
        {
            var result = _migrationEngine.Down(Guid.Parse(customData));
            return new ActivityResult
            {
                Message = result ? "Success" : "Failed"
            };
        }
    }
}
