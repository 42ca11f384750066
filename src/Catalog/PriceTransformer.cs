/*
 * Turns imported price-set DTOs into per-entry lists of prices to add, update and delete in Epi
 * Commerce pricing. Transform caches the markets and the profiling item, then splits the input
 * into chunks. Each chunk resolves its product and variation codes to content references in one
 * batch lookup. TransformPrice loads the existing price details for the resolved entry and builds
 * new details from the DTO. It compares the two rule by rule through IsPriceRuleMatching and
 * IsPriceUnchanged. The result is lazy: the work runs while the caller enumerates it, using the
 * fields set by the latest Transform call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EPiServer.Core;
using Mediachase.Commerce;
using Mediachase.Commerce.Catalog;
using Mediachase.Commerce.Markets;
using Mediachase.Commerce.Pricing;

using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using IPriceDetailValue = Mediachase.Commerce.Pricing.IPriceDetailValue;
using PriceValue = Mediachase.Commerce.Pricing.PriceValue;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Settings;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public partial class PriceTransformer<TPriceSetDto> 
        : ITransformer<TPriceSetDto, PricesToSave>

        where TPriceSetDto : IPriceSetDto
    {
        private readonly IProductCodeResolver _productCodeResolver;
        private readonly ReferenceConverter _referenceConverter;
        private readonly IPipelineSettings _pipelineSettings;
        private readonly IVariationCodeResolver _variationCodeResolver;
        private readonly IPriceDetailService _priceService;
        private readonly IMarketService _marketService;

        /// <summary>
        /// Set on every Transform call and read later while chunks are enumerated; a second
        /// Transform call before the first result is fully enumerated replaces it for both.
        /// </summary>
        private IRuntimeProfilingItem _profilingItem;

        /// <summary>
        /// Snapshot of all markets taken once per Transform call, so GetMarket does not query the
        /// market service for each price entry.
        /// </summary>
        private IReadOnlyCollection<IMarket> _markets;

        /// <summary>
        /// Transformer for prices.
        /// </summary>
        /// <param name="pipelineSettings">Pipeline settings.</param>
        /// <param name="variationCodeResolver">Code resolver for variations.</param>
        /// <param name="productCodeResolver">Code resolver for products.</param>
        /// <param name="referenceConverter">ReferenceConverter used to get Variation content references from.</param>
        /// <param name="priceService">Mediachase Price service for working with prices.</param>
        /// <param name="marketService">Service for accessing Markets.</param>
        public PriceTransformer(
            IPipelineSettings pipelineSettings,
            IVariationCodeResolver variationCodeResolver,
            IProductCodeResolver productCodeResolver,
            ReferenceConverter referenceConverter,
            IPriceDetailService priceService,
            IMarketService marketService)
        {
            _productCodeResolver = productCodeResolver ?? throw new ArgumentNullException(nameof(productCodeResolver));
            _pipelineSettings = pipelineSettings ?? throw new ArgumentNullException(nameof(pipelineSettings));
            _variationCodeResolver = variationCodeResolver ?? throw new ArgumentNullException(nameof(variationCodeResolver));
            _priceService = priceService ?? throw new ArgumentNullException(nameof(priceService));
            _marketService = marketService ?? throw new ArgumentNullException(nameof(marketService));
            _referenceConverter = referenceConverter ?? throw new ArgumentNullException(nameof(referenceConverter));
        }

        /// <summary>
        /// When positive, this overrides the pipeline's paging size as the chunk size; at zero or
        /// below, the pipeline setting applies.
        /// </summary>
        protected virtual int PagingSize { get; private set;  }

        /// <summary>
        /// Transforms prices for Epi Commerce.
        /// </summary>
        /// <param name="context">Import context.</param>
        /// <param name="items">Prices to transforms.</param>
        /// <param name="profilingItem">Profiling timer.</param>
        /// <returns>Transformed items.</returns>
        public IEnumerable<TransformedItem<TPriceSetDto, PricesToSave>> Transform(
            ImportContext context,
            IEnumerable<TPriceSetDto> items,
            IRuntimeProfilingItem profilingItem)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            _profilingItem = profilingItem;
            // For example, PagingSize 0 and a pipeline paging size of 500 gives chunks of 500
            // DTOs.
            var pagingSize = PagingSize > 0 ? PagingSize : _pipelineSettings.PagingSize;

            _markets = _marketService.GetAllMarkets().ToArray();

            // Deferred: chunks are built and transformed only as the caller enumerates, with one
            // content lookup per chunk.
            return items.ToChunks(pagingSize).SelectMany(TransformChunk);
        }

        private IEnumerable<TransformedItem<TPriceSetDto, PricesToSave>> TransformChunk(IReadOnlyCollection<TPriceSetDto> prices)
        {
            // Timed as a single step because the codes of the whole chunk are resolved in one call
            // rather than per price.
            var contentLinks = _profilingItem.Monitor(() =>
            {
                return GetContentReferences(prices);
            });

            // Each DTO is transformed inside its own monitored step; DTOs whose content can't be
            // resolved come back null and are dropped here.
            return
                prices
                    .Select(price => _profilingItem.MonitorStep(() => TransformPrice(price, contentLinks)))
                    .Where(price => price != null);
        }

        private IDictionary<string, ContentReference> GetContentReferences(IReadOnlyCollection<TPriceSetDto> prices)
        {
            // Both the product code and the variation code of every DTO are looked up, so the
            // dictionary can serve whichever one TryResolveContentReference uses.
            var productCodes = prices.Select(_productCodeResolver.ResolveProductCode);
            var variationCodes = prices.Select(_variationCodeResolver.ResolveVariationCode);
            // Distinct keeps repeated codes out of the batch lookup when several DTOs share a
            // product.
            var allCodes = productCodes.Concat(variationCodes).Distinct();

            return _referenceConverter.GetContentLinks(allCodes);
        }

        /// <summary>
        /// Two prices belong to the same rule when price code, price type, market, currency and
        /// minimum quantity all agree. The amount and validity dates are not part of this key, so a
        /// changed amount updates the stored rule instead of adding a second one.
        /// </summary>
        protected virtual bool IsPriceRuleMatching(IPriceDetailValue existingPrice, IPriceDetailValue newPrice)
        {
            return existingPrice.CustomerPricing.PriceCode == newPrice.CustomerPricing.PriceCode
                && existingPrice.CustomerPricing.PriceTypeId == newPrice.CustomerPricing.PriceTypeId
                && existingPrice.MarketId == newPrice.MarketId
                && existingPrice.UnitPrice.Currency.Equals(newPrice.UnitPrice.Currency)
                && existingPrice.MinQuantity == newPrice.MinQuantity;
        }

        /// <summary>
        /// Only UnitPrice is compared, so a change limited to ValidFrom or ValidUntil on a matching
        /// rule counts as unchanged and is not written.
        /// </summary>
        protected virtual bool IsPriceUnchanged(IPriceDetailValue existingPrice, IPriceDetailValue newPrice)
        {
            if (newPrice.UnitPrice != existingPrice.UnitPrice)
            {
                return false;
            }

            return true;
        }

        private TransformedItem<TPriceSetDto, PricesToSave> TransformPrice(
            TPriceSetDto price,
            IDictionary<string, ContentReference> contentLinks)
        {
            ContentReference contentReference;
            string contentCode;

            // An unresolved DTO yields null, which TransformChunk filters out, so it produces no
            // add, update or delete.
            if (!TryResolveContentReference(price, contentLinks, out contentReference, out contentCode))
            {
                return null;
            }

            var catalogKey = new CatalogKey(contentCode);
            // Existing prices are narrowed to this catalog key, so prices stored under other keys
            // for the same content are never matched or deleted.
            var existingPrices = _priceService.List(contentReference).Where(value => value.CatalogKey.Equals(catalogKey)).ToArray();
            var newPrices = CreatePriceDetailValues(price, catalogKey).ToArray();

            var pricesToDelete = GetPricesToDelete(price, existingPrices, newPrices);

            List<IPriceDetailValue> pricesToUpdate = new List<IPriceDetailValue>();
            List<IPriceDetailValue> pricesToAdd = new List<IPriceDetailValue>();

            foreach (var newPrice in newPrices)
            {
                // The first existing price with the same rule is the update target. For example,
                // take an existing Sale price with code A, the default market, USD and minimum
                // quantity 1 at 10. A new one at 12 becomes an update, one at 10 is skipped, and
                // one with minimum 5 has no match and is added.
                var priceToUpdate = existingPrices.FirstOrDefault(x => IsPriceRuleMatching(x, newPrice));
                if (priceToUpdate != null && IsPriceUnchanged(priceToUpdate, newPrice))
                {
                    continue;
                }
                if (priceToUpdate != null)
                {
                    // Carrying the existing PriceValueId over lets the writer's save overwrite
                    // that stored row instead of inserting another.
                    newPrice.PriceValueId = priceToUpdate.PriceValueId;
                    pricesToUpdate.Add(newPrice);
                }
                else
                {
                    pricesToAdd.Add(newPrice);
                }
            }

            var pricesToSave = new PricesToSave()
            {
                CatalogKey = catalogKey,
                PricesToAdd = pricesToAdd,
                PricesToUpdate = pricesToUpdate,
                PricesToDelete = pricesToDelete,
            };

            return new TransformedItem<TPriceSetDto, PricesToSave>(price, pricesToSave);
        }

        protected virtual List<IPriceDetailValue> GetPricesToDelete(TPriceSetDto priceDto, IReadOnlyCollection<IPriceDetailValue> existingPrices, IReadOnlyCollection<IPriceDetailValue> newPrices)
        {
            // Partial DTOs only add or change rules; existing rules that are missing from the DTO
            // are kept.
            if (priceDto.IsPartial)
            {
                return new List<IPriceDetailValue>();
            }

            // For full DTOs, every existing rule with no matching new price is deleted. New
            // entries dropped for an unparseable price type don't count, so their existing rule is
            // removed as well.
            return existingPrices
                .Where(existingPrice => newPrices.FirstOrDefault(newPrice => IsPriceRuleMatching(existingPrice, newPrice)) == null)
                .ToList();
        }

        protected virtual IEnumerable<IPriceDetailValue> CreatePriceDetailValues(
            TPriceSetDto price,
            CatalogKey catalogKey)
        {
            return price
                .Prices.Select(priceValue =>
                {
                    CustomerPricing.PriceType priceType;
                    // The DTO price type is matched to CustomerPricing.PriceType by name, ignoring
                    // case; an entry whose name has no counterpart is dropped rather than failing
                    // the whole set.
                    if (!Enum.TryParse(priceValue.PriceType.ToString(), true, out priceType))
                    {
                        return null;
                    }

                    var market = GetMarket(priceValue, catalogKey);
                    // A null or empty currency falls back to the market's default currency.
                    var currency = string.IsNullOrEmpty(priceValue.Currency) ? market.DefaultCurrency : new Currency(priceValue.Currency);

                    IPriceDetailValue priceDetailValue = new PriceDetailValue
                    {
                        CatalogKey = catalogKey,
                        UnitPrice = new Money(
                            priceValue.Price,
                            currency),
                        MarketId = market.MarketId,
                        ValidFrom = priceValue.ValidFrom,
                        ValidUntil = priceValue.ValidUntil,
                        MinQuantity = priceValue.MinQuantity,
                        CustomerPricing = new CustomerPricing(priceType, priceValue.PriceCode),
                    };

                    return priceDetailValue;
                })
                .ToArray()
                .Where(x => x != null);
        }

        protected virtual IMarket GetMarket(IPriceEntryDto priceValue, CatalogKey catalogKey)
        {
            // Every entry gets the default market from the cached snapshot; neither priceValue nor
            // catalogKey affects the choice here, though overrides receive both.
            var market = _markets.FirstOrDefault(x => x.MarketId == MarketId.Default);

            if (market == null)
            {
                // Without a default market this is raised for every price entry, since each one
                // asks for it.
                throw new Exception("Could not find \"DefaultMarket\"");
            }

            return market;
        }
    }
}
