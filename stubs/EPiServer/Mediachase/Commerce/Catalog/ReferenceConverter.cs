// Stand-in for EPiServer Commerce (Mediachase.Commerce.Catalog.ReferenceConverter): converts between codes, ids and links of stored catalog content.
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;

namespace Mediachase.Commerce.Catalog
{
    public class ReferenceConverter
    {
        private readonly InMemoryContentRepository _contentRepository;

        public ReferenceConverter(InMemoryContentRepository contentRepository)
        {
            _contentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
        }

        public virtual ContentReference GetRootLink()
        {
            return _contentRepository.CatalogRootLink;
        }

        public virtual ContentReference GetContentLink(string code)
        {
            return code != null && GetContentLinks(new[] { code }).TryGetValue(code, out var link) ? link : ContentReference.EmptyReference;
        }

        public virtual IDictionary<string, ContentReference> GetContentLinks(IEnumerable<string> codes)
        {
            var wanted = new HashSet<string>(codes.Where(x => x != null), StringComparer.OrdinalIgnoreCase);
            var links = new Dictionary<string, ContentReference>(StringComparer.OrdinalIgnoreCase);
            foreach (var content in _contentRepository.All())
            {
                var code = CodeOf(content);
                if (code != null && wanted.Contains(code) && !links.ContainsKey(code))
                {
                    links.Add(code, content.ContentLink);
                }
            }

            return links;
        }

        public virtual ContentReference GetContentLink(int contentId)
        {
            return GetLink(contentId, typeof(CatalogContentBase));
        }

        /// <summary>
        /// The version id is ignored here, and the link comes only from stored content of the
        /// matching kind, so an unknown id gives an empty link. Commerce instead builds the link
        /// from the object id, kind and version without a lookup.
        /// </summary>
        public virtual ContentReference GetContentLink(int objectId, CatalogContentType contentType, int versionId)
        {
            return GetLink(objectId, contentType == CatalogContentType.CatalogEntry ? typeof(EntryContentBase)
                : contentType == CatalogContentType.CatalogNode ? typeof(NodeContent) : typeof(CatalogContent));
        }

        public virtual string GetCode(ContentReference contentLink)
        {
            return CodeOf(_contentRepository.Stored(contentLink));
        }

        private ContentReference GetLink(int id, Type type)
        {
            var content = _contentRepository.Stored(new ContentReference(id));
            return type.IsInstanceOfType(content) ? content.ContentLink : ContentReference.EmptyReference;
        }

        private static string CodeOf(ContentData content)
        {
            return (content as NodeContent)?.Code ?? (content as EntryContentBase)?.Code;
        }
    }
}
