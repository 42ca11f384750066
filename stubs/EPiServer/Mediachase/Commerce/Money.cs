// Stand-in for EPiServer Commerce (Mediachase.Commerce.Money): an amount in a currency, compared by value.
using System.Globalization;

namespace Mediachase.Commerce
{
    public struct Money
    {
        public Money(decimal amount, Currency currency)
        {
            Amount = amount;
            Currency = currency;
        }

        public decimal Amount { get; }

        public Currency Currency { get; }

        public override bool Equals(object obj)
        {
            return obj is Money other && other.Amount == Amount && other.Currency.Equals(Currency);
        }

        public override int GetHashCode()
        {
            return Amount.GetHashCode() ^ Currency.GetHashCode();
        }

        public override string ToString()
        {
            return Amount.ToString(CultureInfo.InvariantCulture) + " " + Currency;
        }

        public static bool operator ==(Money a, Money b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Money a, Money b)
        {
            return !a.Equals(b);
        }
    }
}
