// Stand-in for EPiServer Commerce (Mediachase.Commerce.Catalog.CatalogKey): identifies an entry by code, compared case-insensitively.
using System;

namespace Mediachase.Commerce.Catalog
{
    public class CatalogKey
    {
        public CatalogKey(string catalogEntryCode)
        {
            CatalogEntryCode = catalogEntryCode;
        }

        public string CatalogEntryCode { get; }

        public override bool Equals(object obj)
        {
            return obj is CatalogKey other && string.Equals(CatalogEntryCode, other.CatalogEntryCode, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return CatalogEntryCode == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(CatalogEntryCode);
        }

        public override string ToString()
        {
            return CatalogEntryCode;
        }
    }
}
