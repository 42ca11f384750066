using System;

namespace Prinerio.Storefront.Connector.Common.Migration
{
    public class MigrationInfo
    {
        public Guid Id { get; set; }
        public int Order { get; set; }
        public string DisplayName { get; set; }
        public bool Migrated { get; set; }
        public DateTime? DateUtc { get; set; }
        // Recorded as migrated in [storefront].[Migrations] but registered nowhere in code.
        public bool MissingFromCode { get; set; }
    }
}
