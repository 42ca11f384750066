// Stand-in for EPiServer CMS (EPiServer.Web.HostDefinition): a host name of a site.
namespace EPiServer.Web
{
    public class HostDefinition
    {
        public string Name { get; set; }
    }
}
