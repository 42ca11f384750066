namespace Prinerio.Storefront.Connector.Common.Staging
{
    public interface IStagingMigrationService
    {
        // Null when the staging tables do not exist.
        StagingTableCount GetCountFromTables();
        bool TablesExistCheck();
        void EmptyTables();
        void ClearProcessedTables();
    }
}
