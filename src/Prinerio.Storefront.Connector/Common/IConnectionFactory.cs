/*
 * Creates a database connection from a connection string and returns it already open.
 */
using System.Data;

namespace Prinerio.Storefront.Connector.Common
{
    public interface IConnectionFactory
    {
        IDbConnection CreateAndOpen(string connectionString);
    }
}
