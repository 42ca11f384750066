// Stand-in for SqlConnection: "Data Source=<file>" names one SQLite file, which is attached AS storefront to an
// in-memory main database, so that [storefront].[X] names resolve as they do on SQL Server.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class SqlServerConnection : DbConnection
    {
        private readonly SqliteConnection _inner = new SqliteConnection("Data Source=:memory:");

        internal SqliteConnection Inner => _inner;

        public override string ConnectionString { get; set; }
        public override string Database => "storefront";
        public override string DataSource => new DbConnectionStringBuilder { ConnectionString = ConnectionString }["Data Source"] as string;
        /// <summary>
        /// Reports SQLite's version rather than a SQL Server version.
        /// </summary>
        public override string ServerVersion => _inner.ServerVersion;
        public override ConnectionState State => _inner.State;

        public override void Open()
        {
            _inner.Open();
            using (var command = _inner.CreateCommand())
            {
                command.CommandText = "ATTACH DATABASE @file AS storefront";
                command.Parameters.AddWithValue("@file", DataSource);
                command.ExecuteNonQuery();
            }
        }

        public override void Close() => _inner.Close();

        public override void ChangeDatabase(string databaseName) => _inner.ChangeDatabase(databaseName);

        /// <summary>
        /// The isolation level is ignored and SQLite's own transaction is returned, so its
        /// Connection is the inner SQLite connection rather than this object.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => _inner.BeginTransaction();

        protected override DbCommand CreateDbCommand() => new SqlServerCommand { Connection = this };

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
