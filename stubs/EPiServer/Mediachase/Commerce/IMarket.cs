// Stand-in for EPiServer Commerce (Mediachase.Commerce.IMarket): a market with its default currency.
namespace Mediachase.Commerce
{
    public interface IMarket
    {
        MarketId MarketId { get; }

        Currency DefaultCurrency { get; }
    }
}
