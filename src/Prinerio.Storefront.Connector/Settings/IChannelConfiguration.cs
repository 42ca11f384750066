/*
 * Supplies the store id placed into every ImportContext of a run.
 */
namespace Prinerio.Storefront.Connector.Settings
{
    public interface IChannelConfiguration
    {
        string StoreId { get; }
    }
}
