using System;
using System.Data;

namespace Prinerio.Storefront.Connector.Common.Migration
{
    // A change to the staging database, registered in the container; IMigrationEngine runs them in Order.
    public interface IMigration
    {
        Guid Id { get; }
        int Order { get; }
        string DisplayName { get; }
        void Up(IDbConnection connection);
        void Down(IDbConnection connection);
    }
}
