// Stand-in for EPiServer Commerce (EPiServer.Commerce.Catalog.Linking.Relation): a parent-child link between catalog content.
using EPiServer.Core;

namespace EPiServer.Commerce.Catalog.Linking
{
    public class Relation
    {
        public ContentReference Parent { get; set; }

        public ContentReference Child { get; set; }

        internal Relation Copy()
        {
            return (Relation)MemberwiseClone();
        }
    }
}
