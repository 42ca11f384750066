// Stand-in for EPiServer CMS (EPiServer.Core.ContentNotFoundException): thrown for links the content store does not hold.
using System;

namespace EPiServer.Core
{
    public class ContentNotFoundException : Exception
    {
        public ContentNotFoundException(ContentReference contentLink)
            : base("Content with id [" + contentLink + "] was not found.")
        {
        }
    }
}
