// Stand-in for EPiServer Commerce (EPiServer.Commerce.Catalog.Linking.BundleEntry): links an entry into a bundle.
namespace EPiServer.Commerce.Catalog.Linking
{
    public class BundleEntry : Relation
    {
        public string GroupName { get; set; }
    }
}
