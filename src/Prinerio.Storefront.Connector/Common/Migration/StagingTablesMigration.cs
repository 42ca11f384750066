/*
 * Migration with Order 1 for the staging tables. Up runs StagingSchema.CreateTables, which creates
 * only what is missing, and Down runs DropTables, which drops only the tables that exist.
 */
using System;
using System.Data;
using Dapper;
using Prinerio.Storefront.Connector.Common.Staging;

namespace Prinerio.Storefront.Connector.Common.Migration
{
    public class StagingTablesMigration : IMigration
    {
        public Guid Id { get; } = new Guid("A7BE468B-8740-4B43-AD83-C6719ED4EA59");
        public int Order { get; } = 1;
        public string DisplayName { get; } = "Create staging tables";

        public void Up(IDbConnection connection) => connection.Execute(StagingSchema.CreateTables);

        public void Down(IDbConnection connection) => connection.Execute(StagingSchema.DropTables);
    }
}
