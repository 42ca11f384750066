// Stand-in for EPiServer Commerce (Mediachase.Commerce.Currency): a currency by its upper-case code.
namespace Mediachase.Commerce
{
    public struct Currency
    {
        public Currency(string currencyCode)
        {
            CurrencyCode = currencyCode.ToUpperInvariant();
        }

        public string CurrencyCode { get; }

        public override string ToString()
        {
            return CurrencyCode;
        }
    }
}
