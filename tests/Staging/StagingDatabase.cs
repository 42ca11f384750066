/*
 * Gives tests a throwaway settings object with its own connection factory, plus a helper that runs
 * SQL against the file.
 */
using System;
using System.IO;
using Dapper;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Settings;

namespace Prinerio.Storefront.Connector.Tests.Staging
{
    // One staging database file per test, reached through the provider that App.config registers for "StorefrontStaging".
    internal sealed class StagingDatabase : IDatabaseStagingSettings, IDisposable
    {
        /// <summary>
        /// A random name in the temp folder gives each instance a separate file.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");

        public StagingDatabase()
        {
            ConnectionFactory = new ConnectionFactory(this);
        }

        public string ConnectionString => "Data Source=" + _file;
        /// <summary>
        /// The provider name is taken from the default settings, so only the connection string
        /// differs from the configured setup.
        /// </summary>
        public string ProviderName { get; } = new DatabaseStagingSettings().ProviderName;
        public int? CommandTimeout => null;
        public IConnectionFactory ConnectionFactory { get; }

        public void Execute(string sql, object param = null)
        {
            // Every call opens and closes its own connection.
            using (var connection = ConnectionFactory.CreateAndOpen(ConnectionString))
            {
                connection.Execute(sql, param);
            }
        }

        public void Dispose() => File.Delete(_file);
    }
}
