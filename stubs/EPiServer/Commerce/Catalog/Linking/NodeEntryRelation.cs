// Stand-in for EPiServer Commerce (EPiServer.Commerce.Catalog.Linking.NodeEntryRelation): links an entry to a node.
namespace EPiServer.Commerce.Catalog.Linking
{
    public class NodeEntryRelation : Relation
    {
        public bool IsPrimary { get; set; }
    }
}
