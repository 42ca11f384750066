// Stand-in for EPiServer CMS/Commerce (EPiServer.IContentRepository/IContentLoader): one in-memory store for CMS and catalog content.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Security;

namespace EPiServer
{
    public class InMemoryContentRepository : IContentRepository
    {
        private readonly SortedDictionary<int, ContentData> _items = new SortedDictionary<int, ContentData>();
        private readonly ContentTypeRepository _contentTypeRepository;
        private int _lastId;

        public InMemoryContentRepository(ContentTypeRepository contentTypeRepository)
        {
            _contentTypeRepository = contentTypeRepository ?? throw new ArgumentNullException(nameof(contentTypeRepository));
            RootLink = Store(new ContentFolder { Name = "Root" });
            GlobalAssetsLink = Store(new ContentFolder { Name = "Global Assets", ParentLink = RootLink });
            CatalogRootLink = Store(new ContentFolder { Name = "Catalog Root", ParentLink = RootLink });
        }

        public ContentReference RootLink { get; }

        public ContentReference GlobalAssetsLink { get; }

        public ContentReference CatalogRootLink { get; }

        public T Get<T>(ContentReference contentLink) where T : IContent
        {
            lock (_items)
            {
                return (T)(object)Copy(Find(contentLink));
            }
        }

        /// <summary>
        /// The language argument is ignored throughout this stub, unlike EPiServer, which loads the
        /// matching language branch.
        /// </summary>
        public IEnumerable<T> GetChildren<T>(ContentReference contentLink, CultureInfo language) where T : IContent
        {
            lock (_items)
            {
                Find(contentLink);
                return _items.Values.Where(x => x.ParentLink == contentLink).Where(x => x is T).Select(x => (T)(object)Copy(x)).ToList();
            }
        }

        public IEnumerable<IContent> GetItems(IEnumerable<ContentReference> contentLinks, CultureInfo language)
        {
            lock (_items)
            {
                return contentLinks.Select(Stored).Where(x => x != null).Select(x => (IContent)Copy(x)).ToList();
            }
        }

        public T GetDefault<T>(ContentReference parentLink, CultureInfo language) where T : IContent
        {
            return Create<T>(typeof(T), parentLink);
        }

        public T GetDefault<T>(ContentReference parentLink, int contentTypeID, CultureInfo language) where T : IContent
        {
            return Create<T>(_contentTypeRepository.Load(contentTypeID).ModelType, parentLink);
        }

        /// <summary>
        /// Action and access are not checked and no versions are kept: each save overwrites the
        /// stored copy, and the returned reference carries no WorkID, unlike EPiServer.
        /// </summary>
        public ContentReference Save(IContent content, SaveAction action, AccessLevel access)
        {
            lock (_items)
            {
                Find(content.ParentLink);
                if (!ContentReference.IsNullOrEmpty(content.ContentLink))
                {
                    Find(content.ContentLink);
                }

                return Store((ContentData)content);
            }
        }

        public ContentReference Move(ContentReference contentLink, ContentReference destination, AccessLevel requiredSourceAccess, AccessLevel requiredDestinationAccess)
        {
            lock (_items)
            {
                var content = Find(contentLink);
                Find(destination);
                content.ParentLink = destination;
                return content.ContentLink;
            }
        }

        /// <summary>
        /// forceDelete and access are ignored; the item and all its descendants are removed at
        /// once.
        /// </summary>
        public void Delete(ContentReference contentLink, bool forceDelete, AccessLevel access)
        {
            lock (_items)
            {
                var ids = new List<int> { Find(contentLink).ContentLink.ID };
                for (var i = 0; i < ids.Count; i++)
                {
                    ids.AddRange(_items.Values.Where(x => x.ParentLink != null && x.ParentLink.ID == ids[i]).Select(x => x.ContentLink.ID));
                }

                ids.ForEach(id => _items.Remove(id));
            }
        }

        internal ContentData Stored(ContentReference contentLink)
        {
            lock (_items)
            {
                return contentLink != null && _items.TryGetValue(contentLink.ID, out var content) ? content : null;
            }
        }

        internal IReadOnlyList<ContentData> All()
        {
            lock (_items)
            {
                return _items.Values.ToList();
            }
        }

        private ContentData Find(ContentReference contentLink)
        {
            return Stored(contentLink) ?? throw new ContentNotFoundException(contentLink);
        }

        private ContentReference Store(ContentData content)
        {
            if (ContentReference.IsNullOrEmpty(content.ContentLink))
            {
                content.ContentLink = new ContentReference(++_lastId);
            }

            if (string.IsNullOrEmpty(content.RouteSegment))
            {
                // Unlike EPiServer, uniqueness among siblings is not enforced; for example,
                // "Catalog Root" gives "catalog-root".
                content.RouteSegment = Regex.Replace((content.Name ?? string.Empty).ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-');
            }

            _items[content.ContentLink.ID] = Copy(content);
            return content.ContentLink;
        }

        private static ContentData Copy(ContentData content)
        {
            return (ContentData)content.CreateWritableClone();
        }

        private static T Create<T>(Type type, ContentReference parentLink) where T : IContent
        {
            var content = (T)Activator.CreateInstance(type);
            content.ParentLink = parentLink;
            return content;
        }
    }
}
