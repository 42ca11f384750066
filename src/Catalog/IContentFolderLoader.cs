/*
 * Declares loading of content folders for a language selection, either all of them in a chosen
 * sort order (ascending by default) or only the root folder.
 */
using Prinerio.Storefront.Connector.Catalog;
using EPiServer.Core;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Epi.Catalog
{
    public interface IContentFolderLoader<out TContentFolder> where TContentFolder : ContentFolder
    {
        IEnumerable<TContentFolder> LoadAll(ILanguageSelector languageSelector, SortOrder order = SortOrder.Ascending);
        TContentFolder GetRootContentFolder(ILanguageSelector languageSelector);
    }
}
