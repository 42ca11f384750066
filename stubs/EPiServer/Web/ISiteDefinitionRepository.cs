// Stand-in for EPiServer CMS (EPiServer.Web.ISiteDefinitionRepository): lists the sites.
using System.Collections.Generic;

namespace EPiServer.Web
{
    public interface ISiteDefinitionRepository
    {
        IEnumerable<SiteDefinition> List();
    }
}
