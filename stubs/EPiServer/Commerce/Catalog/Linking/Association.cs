// Stand-in for EPiServer Commerce (EPiServer.Commerce.Catalog.Linking.Association): an entry related to another.
using EPiServer.Core;

namespace EPiServer.Commerce.Catalog.Linking
{
    public class Association
    {
        public ContentReference Source { get; set; }

        public ContentReference Target { get; set; }

        internal Association Copy()
        {
            return (Association)MemberwiseClone();
        }
    }
}
