// Stand-in for EPiServer Commerce (Mediachase.Commerce.Pricing.IPriceDetailService implementation): in-memory prices keyed by entry code.
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;

namespace Mediachase.Commerce.Pricing
{
    public class PriceDetailService : IPriceDetailService
    {
        private readonly Dictionary<long, IPriceDetailValue> _prices = new Dictionary<long, IPriceDetailValue>();
        private readonly ReferenceConverter _referenceConverter;
        private long _lastId;

        public PriceDetailService(ReferenceConverter referenceConverter)
        {
            _referenceConverter = referenceConverter ?? throw new ArgumentNullException(nameof(referenceConverter));
        }

        public IList<IPriceDetailValue> List(ContentReference catalogContentReference)
        {
            var catalogKey = new CatalogKey(_referenceConverter.GetCode(catalogContentReference));
            lock (_prices)
            {
                return _prices.Values.Where(x => x.CatalogKey.Equals(catalogKey)).Select(Copy).ToList();
            }
        }

        public IList<IPriceDetailValue> Save(IEnumerable<IPriceDetailValue> priceValues)
        {
            lock (_prices)
            {
                var saved = new List<IPriceDetailValue>();
                foreach (var price in priceValues.Select(Copy))
                {
                    price.PriceValueId = price.PriceValueId == 0 ? ++_lastId : price.PriceValueId;
                    _lastId = Math.Max(_lastId, price.PriceValueId);
                    _prices[price.PriceValueId] = price;
                    saved.Add(Copy(price));
                }

                return saved;
            }
        }

        public void Delete(IEnumerable<long> priceValueIds)
        {
            lock (_prices)
            {
                foreach (var id in priceValueIds)
                {
                    _prices.Remove(id);
                }
            }
        }

        private static IPriceDetailValue Copy(IPriceDetailValue price)
        {
            return new PriceDetailValue
            {
                PriceValueId = price.PriceValueId,
                CatalogKey = price.CatalogKey,
                MarketId = price.MarketId,
                CustomerPricing = price.CustomerPricing,
                ValidFrom = price.ValidFrom,
                ValidUntil = price.ValidUntil,
                MinQuantity = price.MinQuantity,
                UnitPrice = price.UnitPrice
            };
        }
    }
}
