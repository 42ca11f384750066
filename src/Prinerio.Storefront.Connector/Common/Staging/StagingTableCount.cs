/*
 * Counts that Dapper fills from the column aliases in StagingMigrationService.GetCountFromTables,
 * matched by name.
 */
namespace Prinerio.Storefront.Connector.Common.Staging
{
    public class StagingTableCount
    {
        public long TotalDocuments { get; set; }
        public long TotalDocumentsProcessed { get; set; }
        public long TotalModuleSets { get; set; }
        public long TotalModuleSetsProcessed { get; set; }
    }
}
