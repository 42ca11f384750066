/*
 * Full staging document for the detail page: Data holds the stored JSON text and ProcessedBy the
 * sorted names of the processes recorded for it.
 */
using System;

namespace Prinerio.Storefront.Connector.Epi.Features.StorefrontVisualizer.Models
{
    public class DocumentViewModel
    {
        public int Id { get; set; }
        public string Key { get; set; }
        public int StagingType { get; set; }
        public string Group { get; set; }
        public int Set { get; set; }
        public DateTime DateCreatedUtc { get; set; }
        public string[] ProcessedBy { get; set; }
        public string Data { get; set; }
    }
}
