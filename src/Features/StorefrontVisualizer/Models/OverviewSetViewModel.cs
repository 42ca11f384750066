/*
 * One group and set with its document count and its earliest and latest creation times.
 */
using System;

namespace Prinerio.Storefront.Connector.Epi.Features.StorefrontVisualizer.Models
{
    public class OverviewSetViewModel
    {
        public string Group { get; set; }
        public int Set { get; set; }
        public int Documents { get; set; }
        public DateTime MinDate { get; set; }
        public DateTime MaxDate { get; set; }
    }
}
