// Stand-in for EPiServer Commerce (EPiServer.Commerce.Catalog.ContentTypes.CatalogContent): a catalog with its languages and defaults.
using EPiServer.Commerce.SpecializedProperties;

namespace EPiServer.Commerce.Catalog.ContentTypes
{
    public class CatalogContent : CatalogContentBase
    {
        public ItemCollection<string> CatalogLanguages { get; } = new ItemCollection<string>();

        public string DefaultCurrency { get; set; }

        public string DefaultLanguage { get; set; }

        public string WeightBase { get; set; }
    }
}
