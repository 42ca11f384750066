/*
 * Turns price deletion records into PriceToDelete items, chunk by chunk. Transform splits the
 * input into chunks of the configured paging size and resolves the content links for each chunk
 * with one batched lookup. It then builds the item for each deletion from that lookup. Results
 * that come back null are dropped, so deletions that yield no price produce no item. PriceIsEqual
 * is an overridable price-code comparison.
 */
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Settings;
using Mediachase.Commerce.Catalog;
using Mediachase.Commerce.Pricing;
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Catalog;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public partial class PriceDeletionTransformer<TPriceDeletionDto> : ITransformer<TPriceDeletionDto, PriceToDelete>
        where TPriceDeletionDto : IPriceDeletionDto
    {
        private readonly IProductCodeResolver _productCodeResolver;
        private readonly IPipelineSettings _pipelineSettings;
        private readonly IPriceDetailService _priceDetailService;
        private readonly IVariationCodeResolver _variationCodeResolver;
        private readonly ReferenceConverter _referenceConverter;

        public PriceDeletionTransformer(IPipelineSettings pipelineSettings, IPriceDetailService priceDetailService, IVariationCodeResolver variationCodeResolver, IProductCodeResolver productCodeResolver, ReferenceConverter referenceConverter)
        {
            _productCodeResolver = productCodeResolver ?? throw new ArgumentNullException(nameof(productCodeResolver));
            _pipelineSettings = pipelineSettings ?? throw new ArgumentNullException(nameof(pipelineSettings));
            _priceDetailService = priceDetailService ?? throw new ArgumentNullException(nameof(priceDetailService));
            _variationCodeResolver = variationCodeResolver ?? throw new ArgumentNullException(nameof(variationCodeResolver));

            _referenceConverter = referenceConverter ?? throw new ArgumentNullException(nameof(referenceConverter));
        }

        public IEnumerable<TransformedItem<TPriceDeletionDto, PriceToDelete>> Transform(
            ImportContext context,
            IEnumerable<TPriceDeletionDto> items,
            IRuntimeProfilingItem profilingItem)
        {
            // The chain is lazy. Chunks are read, resolved and transformed only as the caller
            // enumerates.
            return items
                .ToChunks(_pipelineSettings.PagingSize)
                .SelectMany(deletions => TransformChunk(deletions, profilingItem))
                .Where(item => item != null);
        }

        private IEnumerable<TransformedItem<TPriceDeletionDto, PriceToDelete>> TransformChunk(
            IReadOnlyCollection<TPriceDeletionDto> deletions,
            IRuntimeProfilingItem profilingItem)
        {
            // The lookup runs once per chunk and covers every deletion in it, rather than one
            // query per record.
            var contentLinks = profilingItem.Monitor(() => GetContentReferences(deletions));

            foreach (var priceDeletion in deletions)
            {
                yield return profilingItem.MonitorStep(() => TransformPrice(priceDeletion, contentLinks));
            }
        }

        private IDictionary<string, EPiServer.Core.ContentReference> GetContentReferences(IReadOnlyCollection<TPriceDeletionDto> priceDeletions)
        {
            var productCodes = priceDeletions.Select(p => p.ProductCode);
            var variationCodes = priceDeletions.Select(p => p.VariationCode);
            // Product and variation codes go into one distinct set. For example, (P1,V1) and
            // (P1,V2) give the single lookup P1, V1, V2.
            var allCodes = productCodes.Concat(variationCodes).Distinct();

            return _referenceConverter.GetContentLinks(allCodes);
        }

        protected virtual bool PriceIsEqual(TPriceDeletionDto deletion, IPriceDetailValue price)
        {
            // The comparison is exact and case-sensitive on price code only. Override it to match
            // on further price fields.
            return deletion.PriceCode == price.CustomerPricing.PriceCode;
        }
    }
}
