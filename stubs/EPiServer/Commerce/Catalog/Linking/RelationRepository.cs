// Stand-in for EPiServer Commerce (EPiServer.Commerce.Catalog.Linking.IRelationRepository implementation): in-memory relations between stored content.
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Core;

namespace EPiServer.Commerce.Catalog.Linking
{
    public class RelationRepository : IRelationRepository
    {
        /// <summary>
        /// Relations live only in this list for the lifetime of the instance, whereas Episerver
        /// Commerce stores them in its catalog database.
        /// </summary>
        private readonly List<Relation> _relations = new List<Relation>();
        private readonly InMemoryContentRepository _contentRepository;

        public RelationRepository(InMemoryContentRepository contentRepository)
        {
            _contentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
        }

        public IEnumerable<T> GetChildren<T>(ContentReference parentLink) where T : Relation
        {
            return Find<T>(x => x.Parent == parentLink);
        }

        public IEnumerable<T> GetParents<T>(ContentReference childLink) where T : Relation
        {
            return Find<T>(x => x.Child == childLink);
        }

        public void UpdateRelations(IEnumerable<Relation> relations)
        {
            lock (_relations)
            {
                foreach (var relation in relations)
                {
                    _relations.RemoveAll(x => Same(x, relation));
                    _relations.Add(relation.Copy());
                }
            }
        }

        public void RemoveRelations(IEnumerable<Relation> relations)
        {
            lock (_relations)
            {
                foreach (var relation in relations)
                {
                    _relations.RemoveAll(x => Same(x, relation));
                }
            }
        }

        private IEnumerable<T> Find<T>(Func<Relation, bool> match) where T : Relation
        {
            lock (_relations)
            {
                return _relations.Where(match).OfType<T>()
                    .Where(x => _contentRepository.Stored(x.Parent) != null && _contentRepository.Stored(x.Child) != null)
                    .Select(x => (T)x.Copy()).ToList();
            }
        }

        private static bool Same(Relation x, Relation y)
        {
            return x.GetType() == y.GetType() && x.Parent == y.Parent && x.Child == y.Child
                   && (x as NodeEntryRelation)?.IsPrimary == (y as NodeEntryRelation)?.IsPrimary
                   && (x as BundleEntry)?.GroupName == (y as BundleEntry)?.GroupName;
        }
    }
}
