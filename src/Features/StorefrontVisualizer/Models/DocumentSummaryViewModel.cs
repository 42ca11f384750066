/*
 * Summary row for a staging document in lists; Size is the byte length of the stored Data, as the
 * query computes it.
 */
using System;

namespace Prinerio.Storefront.Connector.Epi.Features.StorefrontVisualizer.Models
{
    public class DocumentSummaryViewModel
    {
        public int Id { get; set; }
        public string Key { get; set; }
        public int StagingType { get; set; }
        public string Group { get; set; }
        public int Set { get; set; }
        public DateTime DateCreatedUtc { get; set; }
        public long Size { get; set; }
    }
}
