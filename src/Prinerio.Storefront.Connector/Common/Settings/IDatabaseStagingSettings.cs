/*
 * Connection string, provider name and optional command timeout for the staging database.
 */
namespace Prinerio.Storefront.Connector.Common.Settings
{
    public interface IDatabaseStagingSettings
    {
        string ConnectionString { get; }
        string ProviderName { get; }
        int? CommandTimeout { get; }
    }
}
