/*
 * Totals for one staging type within a set; Documents receives the COUNT(*) value.
 */
using System;

namespace Prinerio.Storefront.Connector.Epi.Features.StorefrontVisualizer.Models
{
    public class SetRecordViewModel
    {
        public int Type { get; set; }
        public string Documents { get; set; }
        public DateTime MinDate { get; set; }
        public DateTime MaxDate { get; set; }
    }
}
