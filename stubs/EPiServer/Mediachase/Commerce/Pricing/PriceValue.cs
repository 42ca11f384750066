// Stand-in for EPiServer Commerce (Mediachase.Commerce.Pricing.PriceValue): only named by an unused alias in PriceTransformer.cs.
namespace Mediachase.Commerce.Pricing
{
    public class PriceValue
    {
    }
}
