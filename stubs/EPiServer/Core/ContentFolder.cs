// Stand-in for EPiServer CMS (EPiServer.Core.ContentFolder): a folder in the asset tree.
namespace EPiServer.Core
{
    public class ContentFolder : ContentData, IContent
    {
    }
}
