// Stand-in for EPiServer Commerce (Mediachase.Commerce.Markets.IMarketService): lists the markets.
using System.Collections.Generic;

namespace Mediachase.Commerce.Markets
{
    public interface IMarketService
    {
        IEnumerable<IMarket> GetAllMarkets();
    }
}
