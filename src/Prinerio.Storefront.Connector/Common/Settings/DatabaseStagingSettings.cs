/*
 * Reads the staging database settings once, in the constructor. A missing connection string
 * therefore fails when the object is built, and later configuration changes are not seen.
 */
using System.Configuration;

namespace Prinerio.Storefront.Connector.Common.Settings
{
    // The host's connection string "StorefrontStaging" (with its providerName) and appSetting "Storefront:CommandTimeout".
    public class DatabaseStagingSettings : IDatabaseStagingSettings
    {
        public const string ConnectionStringName = "StorefrontStaging";

        public DatabaseStagingSettings()
        {
            var connection = ConfigurationManager.ConnectionStrings[ConnectionStringName]
                ?? throw new ConfigurationErrorsException($"The connection string '{ConnectionStringName}' is missing.");
            ConnectionString = connection.ConnectionString;
            // An empty or missing providerName falls back to System.Data.SqlClient.
            ProviderName = string.IsNullOrEmpty(connection.ProviderName) ? "System.Data.SqlClient" : connection.ProviderName;
            // A missing or non-integer value gives null, which callers pass as the command
            // timeout.
            CommandTimeout = int.TryParse(ConfigurationManager.AppSettings["Storefront:CommandTimeout"], out var timeout) ? timeout : (int?)null;
        }

        public string ConnectionString { get; }
        public string ProviderName { get; }
        public int? CommandTimeout { get; }
    }
}
