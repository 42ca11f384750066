// Stand-in for EPiServer Commerce (Mediachase.Commerce.Pricing.IPriceDetailService): lists, saves and deletes entry prices.
using System.Collections.Generic;
using EPiServer.Core;

namespace Mediachase.Commerce.Pricing
{
    public interface IPriceDetailService
    {
        IList<IPriceDetailValue> List(ContentReference catalogContentReference);

        IList<IPriceDetailValue> Save(IEnumerable<IPriceDetailValue> priceValues);

        void Delete(IEnumerable<long> priceValueIds);
    }
}
