// Stand-in for EPiServer Commerce (EPiServer.Commerce.Catalog.Linking.IAssociationRepository): reads and writes associations.
using System.Collections.Generic;
using EPiServer.Core;

namespace EPiServer.Commerce.Catalog.Linking
{
    public interface IAssociationRepository
    {
        IEnumerable<Association> GetAssociations(ContentReference contentLink);

        void UpdateAssociations(IEnumerable<Association> associations);

        void RemoveAssociations(IEnumerable<Association> associations);
    }
}
