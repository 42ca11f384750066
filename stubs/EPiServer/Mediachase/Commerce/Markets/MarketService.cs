// Stand-in for EPiServer Commerce (Mediachase.Commerce.Markets.MarketService): the markets the host keeps in Markets; starts, like Commerce, with DEFAULT in USD.
using System.Collections.Generic;
using System.Linq;

namespace Mediachase.Commerce.Markets
{
    public class MarketService : IMarketService
    {
        public IList<IMarket> Markets { get; } = new List<IMarket> { new MarketImpl(MarketId.Default, new Currency("USD")) };

        public IEnumerable<IMarket> GetAllMarkets()
        {
            return Markets.ToList();
        }
    }
}
