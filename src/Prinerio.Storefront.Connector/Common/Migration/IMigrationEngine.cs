/*
 * Lists the known migrations and runs one, or all pending ones, with success reported as a bool.
 */
using System;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Migration
{
    public interface IMigrationEngine
    {
        IEnumerable<MigrationInfo> GetAllMigrations();
        bool Up(Guid id);
        bool Down(Guid id);
        bool UpAll();
    }
}
