/*
 * Declares media tree operations per language selection: mapping category references to content
 * folder references, synchronizing the media tree, and getting a fallback folder.
 */
using EPiServer.Core;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public interface IMediaHierarchyService
    {
        Dictionary<ContentReference, ContentReference> GetCategoryToContentFolderMapping(ILanguageSelector languageSelector);
        void SynchronizeMediaTree(ILanguageSelector languageSelector);
        ContentReference GetContentFolderFallback(ILanguageSelector languageSelector);
    }
}
