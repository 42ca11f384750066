using System;
using System.Linq;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;

namespace Prinerio.Storefront.Connector.Catalog
{
    // The kit's map of group name to the record ids (= variation codes) it offers, e.g. {"Shirt":["v1","v2"]};
    // groups of the same name are merged.
    public class BundleConfigurationService
    {
        private readonly IProductKitDto _productKit;
        private readonly ISerializer _serializer;

        public BundleConfigurationService(IProductKitDto productKit, ISerializer serializer)
        {
            _productKit = productKit ?? throw new ArgumentNullException(nameof(productKit));
            _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
        }

        public string ToJson()
        {
            var map = _productKit.ProductKitGroups
                .GroupBy(x => x.GroupName)
                .ToDictionary(x => x.Key, x => x.SelectMany(group => group.RecordIds).Distinct().ToArray());

            return _serializer.Serialize(map);
        }
    }
}
