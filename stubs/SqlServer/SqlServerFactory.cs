// Stand-in for Microsoft SQL Server (the staging database, reached through System.Data.SqlClient in production):
// an ADO.NET provider registered under the invariant name "SqlServer.StandIn", backed by Mono.Data.Sqlite.
using System.Data.Common;

namespace SqlServerStandIn
{
    public sealed class SqlServerFactory : DbProviderFactory
    {
        public static readonly SqlServerFactory Instance = new SqlServerFactory();

        public override DbConnection CreateConnection() => new SqlServerConnection();
    }
}
