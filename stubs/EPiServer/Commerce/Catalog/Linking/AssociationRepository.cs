// Stand-in for EPiServer Commerce (EPiServer.Commerce.Catalog.Linking.IAssociationRepository implementation): in-memory associations between stored entries.
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Core;

namespace EPiServer.Commerce.Catalog.Linking
{
    public class AssociationRepository : IAssociationRepository
    {
        /// <summary>
        /// Associations live only in this list for the lifetime of the instance, whereas Episerver
        /// Commerce stores them in its catalog database.
        /// </summary>
        private readonly List<Association> _associations = new List<Association>();
        private readonly InMemoryContentRepository _contentRepository;

        public AssociationRepository(InMemoryContentRepository contentRepository)
        {
            _contentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
        }

        public IEnumerable<Association> GetAssociations(ContentReference contentLink)
        {
            lock (_associations)
            {
                return _associations.Where(x => x.Source == contentLink && _contentRepository.Stored(x.Source) != null && _contentRepository.Stored(x.Target) != null)
                    .Select(x => x.Copy()).ToList();
            }
        }

        public void UpdateAssociations(IEnumerable<Association> associations)
        {
            lock (_associations)
            {
                foreach (var association in associations)
                {
                    _associations.RemoveAll(x => x.Source == association.Source && x.Target == association.Target);
                    _associations.Add(association.Copy());
                }
            }
        }

        public void RemoveAssociations(IEnumerable<Association> associations)
        {
            lock (_associations)
            {
                foreach (var association in associations)
                {
                    _associations.RemoveAll(x => x.Source == association.Source && x.Target == association.Target);
                }
            }
        }
    }
}
