// Stand-in for EPiServer Commerce (Mediachase.Commerce.Markets.MarketImpl): a market.
namespace Mediachase.Commerce.Markets
{
    public class MarketImpl : IMarket
    {
        public MarketImpl(MarketId marketId, Currency defaultCurrency)
        {
            MarketId = marketId;
            DefaultCurrency = defaultCurrency;
        }

        public MarketId MarketId { get; }

        public Currency DefaultCurrency { get; }
    }
}
