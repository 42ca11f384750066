// Stand-in for EPiServer CMS (EPiServer.Core.IContent): a stored content item.
namespace EPiServer.Core
{
    public interface IContent
    {
        ContentReference ContentLink { get; set; }

        ContentReference ParentLink { get; set; }

        string Name { get; set; }
    }
}
