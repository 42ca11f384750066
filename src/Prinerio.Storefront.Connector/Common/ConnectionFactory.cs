/*
 * Opens database connections through the ADO.NET provider named in the staging settings.
 */
using System;
using System.Data;
using System.Data.Common;
using Prinerio.Storefront.Connector.Common.Settings;

namespace Prinerio.Storefront.Connector.Common
{
    // Opens connections through the ADO.NET provider that the staging connection string names.
    public class ConnectionFactory : IConnectionFactory
    {
        private readonly IDatabaseStagingSettings _settings;

        public ConnectionFactory(IDatabaseStagingSettings settings)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public IDbConnection CreateAndOpen(string connectionString)
        {
            // The provider is looked up from ProviderName on every call, and DbProviderFactories
            // throws when that invariant name is not registered.
            var connection = DbProviderFactories.GetFactory(_settings.ProviderName).CreateConnection();
            try
            {
                connection.ConnectionString = connectionString;
                connection.Open();
            }
            catch
            {
                // A connection that fails to take the string or to open is disposed before the
                // exception is rethrown, so a failed call leaves no connection behind.
                connection.Dispose();
                throw;
            }

            // On success the caller owns the open connection and must dispose it.
            return connection;
        }
    }
}
