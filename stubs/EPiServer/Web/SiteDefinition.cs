// Stand-in for EPiServer CMS (EPiServer.Web.SiteDefinition): a site with its hosts and global assets folder.
using System.Collections.Generic;
using EPiServer.Core;

namespace EPiServer.Web
{
    public class SiteDefinition
    {
        public static SiteDefinition Current { get; set; }

        public string Name { get; set; }

        public ContentReference GlobalAssetsRoot { get; set; }

        public IList<HostDefinition> Hosts { get; } = new List<HostDefinition>();
    }
}
