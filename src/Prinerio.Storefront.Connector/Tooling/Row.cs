/*
 * A table row whose constructor enumerates the given columns once and keeps them in its own list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Prinerio.Storefront.Connector.Tooling
{
    public class Row
    {
        public Row(IEnumerable<Column> columns)
        {
            Columns = columns.ToList();
        }

        public IEnumerable<Column> Columns { get; }
    }
}
