// Stand-in for EPiServer CMS (EPiServer.IContentRepository): creates, saves, moves and deletes content.
using System.Globalization;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;

namespace EPiServer
{
    public interface IContentRepository : IContentLoader
    {
        T GetDefault<T>(ContentReference parentLink, CultureInfo language) where T : IContent;

        T GetDefault<T>(ContentReference parentLink, int contentTypeID, CultureInfo language) where T : IContent;

        ContentReference Save(IContent content, SaveAction action, AccessLevel access);

        ContentReference Move(ContentReference contentLink, ContentReference destination, AccessLevel requiredSourceAccess, AccessLevel requiredDestinationAccess);

        void Delete(ContentReference contentLink, bool forceDelete, AccessLevel access);
    }
}
