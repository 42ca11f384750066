/*
 * Follows StagingMigrationService through the life of the staging tables, checking the four counts
 * at each stage. The tables start absent, are created by StagingTablesMigration and filled, are
 * partly and then fully cleared, and are finally dropped.
 */
using Prinerio.Storefront.Connector.Common.Migration;
using Prinerio.Storefront.Connector.Common.Staging;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Staging
{
    public class StagingMigrationServiceTests
    {
        [Fact]
        public void Counts_follow_documents_staged_processed_cleared_and_emptied()
        {
            using (var database = new StagingDatabase())
            {
                var service = new StagingMigrationService(database.ConnectionFactory, database);
                var migration = new StagingTablesMigration();
                var engine = new MigrationEngine(new IMigration[] { migration }, database.ConnectionFactory, database);
                // Before the migration the tables do not exist, and the counts are null rather
                // than zeros.
                Assert.False(service.TablesExistCheck());
                Assert.Null(service.GetCountFromTables());

                Assert.True(engine.UpAll());
                database.Execute(
                    "INSERT INTO [storefront].[StagingDocuments] ([Key], [Type], [Group], [Set], [Data]) VALUES (@Key, @Type, N'Catalog', 1, N'{}')",
                    new[] { new { Key = "P1", Type = StagingType.Product }, new { Key = "P2", Type = StagingType.Product }, new { Key = "P1", Type = StagingType.PriceSet } });
                database.Execute("INSERT INTO [storefront].[ModuleSets] ([Group], [Set]) VALUES (N'Catalog', 1)");
                // Two documents share the key P1 but differ in type, and both count: three
                // documents, no processed ones, one module set.
                Assert.Equal(new long[] { 3, 0, 1, 0 }, Counts(service));

                // Two languages: each product document is processed twice by the same step.
                database.Execute(@"
INSERT INTO [storefront].[StagingDocumentProcesses] ([StagingId], [ProcessName]) SELECT [Id], N'Products' FROM [storefront].[StagingDocuments] WHERE [Type] = @Type
INSERT INTO [storefront].[StagingDocumentProcesses] ([StagingId], [ProcessName]) SELECT [Id], N'Products' FROM [storefront].[StagingDocuments] WHERE [Type] = @Type
INSERT INTO [storefront].[ModuleSetProcesses] ([ModuleSetId], [ModuleName]) SELECT [Id], [Group] FROM [storefront].[ModuleSets]",
                    new { Type = StagingType.Product });
                // Four process rows for two products count as two, because each processed document
                // is counted once. The single module-set process makes the last count 1.
                Assert.Equal(new long[] { 3, 2, 1, 1 }, Counts(service));

                service.ClearProcessedTables();
                // Clearing removes only the process records and keeps the documents and module
                // sets.
                Assert.Equal(new long[] { 3, 0, 1, 0 }, Counts(service));

                service.EmptyTables();
                Assert.Equal(new long[] { 0, 0, 0, 0 }, Counts(service));

                Assert.True(engine.Down(migration.Id));
                Assert.False(service.TablesExistCheck());
                // After Down the tables are gone again, and the counts are null.
                Assert.Null(service.GetCountFromTables());
            }
        }

        private static long[] Counts(IStagingMigrationService service)
        {
            var count = service.GetCountFromTables();
            // Fixed order: documents, processed documents, module sets, processed module sets.
            return new[] { count.TotalDocuments, count.TotalDocumentsProcessed, count.TotalModuleSets, count.TotalModuleSetsProcessed };
        }
    }
}
