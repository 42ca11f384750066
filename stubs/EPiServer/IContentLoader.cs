// Stand-in for EPiServer CMS (EPiServer.IContentLoader): reads content from the in-memory store.
using System.Collections.Generic;
using System.Globalization;
using EPiServer.Core;

namespace EPiServer
{
    public interface IContentLoader
    {
        T Get<T>(ContentReference contentLink) where T : IContent;

        IEnumerable<T> GetChildren<T>(ContentReference contentLink, CultureInfo language) where T : IContent;

        IEnumerable<IContent> GetItems(IEnumerable<ContentReference> contentLinks, CultureInfo language);
    }
}
