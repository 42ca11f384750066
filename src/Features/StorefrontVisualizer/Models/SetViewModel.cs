/*
 * One group and set with its per-type records, as shown on the set page.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Epi.Features.StorefrontVisualizer.Models
{
    public class SetViewModel
    {
        public string Group { get; set; }
        public int Set { get; set; }
        public IEnumerable<SetRecordViewModel> Records { get; set; }
    }
}
