// Stand-in for EPiServer Commerce (Mediachase.Commerce.Pricing.CustomerPricing): whom a price applies to.
namespace Mediachase.Commerce.Pricing
{
    public class CustomerPricing
    {
        public CustomerPricing(PriceType priceTypeId, string priceCode)
        {
            PriceTypeId = priceTypeId;
            PriceCode = priceCode;
        }

        public enum PriceType
        {
            AllCustomers = 0,
            UserName = 1,
            PriceGroup = 2
        }

        public PriceType PriceTypeId { get; }

        public string PriceCode { get; }
    }
}
