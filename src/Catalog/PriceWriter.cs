/*
 * Applies the change lists built for each price set to the Epi Commerce price detail service.
 * Write is a lazy iterator. For each item, it first deletes prices and then saves the adds and
 * updates, inside one monitored step, just before yielding the item. Nothing is written until the
 * caller enumerates the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Mediachase.Commerce;
using Mediachase.Commerce.Pricing;

using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using IPriceDetailValue = Mediachase.Commerce.Pricing.IPriceDetailValue;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public class PriceWriter<TPriceSetDto>
        : IWriter<TPriceSetDto, PricesToSave>

        where TPriceSetDto : class, IPriceSetDto
    {
        private readonly IPriceDetailService _priceService;

        /// <summary>
        /// Writes prices to Epi Commerce.
        /// </summary>
        /// <param name="priceService">Price service for working with prices.</param>
        public PriceWriter(IPriceDetailService priceService)
        {
            _priceService = priceService ?? throw new ArgumentNullException(nameof(priceService));
        }

        protected virtual int PagingSize { get; private set; }

        /// <summary>
        /// Writes transformed prices to Epi Commerce.
        /// </summary>
        /// <param name="context">Import context.</param>
        /// <param name="transformedItems">Prices to write.</param>
        /// <param name="profilingItem">Profiling timer.</param>
        /// <returns>Written prices.</returns>
        public IEnumerable<TransformedItem<TPriceSetDto, PricesToSave>> Write(
            ImportContext context,
            IEnumerable<TransformedItem<TPriceSetDto, PricesToSave>> transformedItems,
            IRuntimeProfilingItem profilingItem)
        {
            // Because Write is an iterator method, this null check runs on first enumeration, not
            // when Write is called.
            if (transformedItems == null)
            {
                throw new ArgumentNullException(nameof(transformedItems));
            }

            foreach (var prices in transformedItems)
            {
                profilingItem.MonitorStep(() => WritePrice(prices));

                yield return prices;
            }
        }

        private void WritePrice(TransformedItem<TPriceSetDto, PricesToSave> prices)
        {
            // Adds and updates go to the service in one Save call; updates are told apart only by
            // the PriceValueId copied from the stored price.
            var pricesToSave = prices.Target.PricesToAdd.Concat(prices.Target.PricesToUpdate).ToList();

            // Deletes run before the save, and each call is skipped when its list is empty, so the
            // service is never called with nothing to do.
            if (prices.Target.PricesToDelete.Any())
            {
                DeletePrices(prices.Target.PricesToDelete);
            }

            if (pricesToSave.Any())
            {
                SavePrices(pricesToSave);
            }
        }

        protected virtual void DeletePrices(ICollection<IPriceDetailValue> prices)
        {
            // Stored rows are removed by their PriceValueId, which the deletion list carries over
            // from the existing prices.
            _priceService.Delete(prices.Select(x => x.PriceValueId));
        }

        protected virtual void SavePrices(ICollection<IPriceDetailValue> prices)
        {
            _priceService.Save(prices);
        }
    }
}
