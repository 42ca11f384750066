// Stand-in for EPiServer Commerce (EPiServer.Commerce.Catalog.Linking.IRelationRepository): reads and writes catalog relations.
using System.Collections.Generic;
using EPiServer.Core;

namespace EPiServer.Commerce.Catalog.Linking
{
    public interface IRelationRepository
    {
        IEnumerable<T> GetChildren<T>(ContentReference parentLink) where T : Relation;

        IEnumerable<T> GetParents<T>(ContentReference childLink) where T : Relation;

        void UpdateRelations(IEnumerable<Relation> relations);

        void RemoveRelations(IEnumerable<Relation> relations);
    }
}
