/*
 * Language and store id for one pass of steps; RunModule builds one per set and language.
 */
namespace Prinerio.Storefront.Connector
{
    public class ImportContext
    {
        public ImportContext(string language, string storeId)
        {
            Language = language;
            StoreId = storeId;
        }

        public string Language { get; }

        public string StoreId { get; }
    }
}
