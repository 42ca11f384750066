/*
 * Stores the product-kit-to-variation map on each bundle as JSON. The map is built from the source
 * record by a BundleConfigurationService that uses the injected serializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class ProductKitMatrixPatcher<TProductKitDto, TProductKit> : IPatcher<TProductKitDto, ProductKitToSave<TProductKit>>
        where TProductKitDto : IProductKitDto
        where TProductKit : BundleContent, IBundleConfiguration
    {
        private readonly ISerializer _serializer;

        public ProductKitMatrixPatcher(ISerializer serializer)
        {
            _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
        }

        public IEnumerable<TransformedItem<TProductKitDto, ProductKitToSave<TProductKit>>> Patch(
            ImportContext context, IEnumerable<TransformedItem<TProductKitDto,
            ProductKitToSave<TProductKit>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            // Select is lazy, so nothing is serialized until the result is enumerated. A null
            // sequence makes Select throw ArgumentNullException at once.
            return transformedItems.Select(item => profilingItem.MonitorStep(() =>
            {
                // A new service is built for every item, from that item's record alone.
                var service =
                    new BundleConfigurationService(item
                        .Source, _serializer);
                item.Target.Bundle.ProductKitToVariationMapJson = service.ToJson();
                return item;
            }));
        }
    }
}
