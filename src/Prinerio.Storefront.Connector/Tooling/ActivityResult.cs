/*
 * Result of an activity, holding a message text and an error text.
 */
namespace Prinerio.Storefront.Connector.Tooling
{
    public class ActivityResult
    {
        public string Message { get; set; }

        public string Error { get; set; }
    }
}
