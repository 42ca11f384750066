// Stand-in for EPiServer Commerce (Mediachase.Commerce.MarketId): a market id, compared case-insensitively.
using System;

namespace Mediachase.Commerce
{
    public struct MarketId
    {
        public static readonly MarketId Default = new MarketId("DEFAULT");

        public MarketId(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public override bool Equals(object obj)
        {
            return obj is MarketId other && string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return Value == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Value);
        }

        public override string ToString()
        {
            return Value;
        }

        public static bool operator ==(MarketId a, MarketId b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(MarketId a, MarketId b)
        {
            return !a.Equals(b);
        }
    }
}
