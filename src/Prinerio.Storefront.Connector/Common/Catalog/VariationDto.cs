/*
 * Settable staged variation; dimension strings may stay null, since VariationNameFormatter skips
 * null or whitespace parts, and Properties starts empty.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class VariationDto : IVariationDto
    {
        public string RecordId { get; set; }

        public string Color { get; set; }

        public string Size { get; set; }

        public string Style { get; set; }

        public string Configuration { get; set; }

        public IEnumerable<IPropertyDto> Properties { get; set; } = new List<IPropertyDto>();
    }
}
