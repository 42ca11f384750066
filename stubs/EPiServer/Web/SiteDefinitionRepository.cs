// Stand-in for EPiServer CMS (EPiServer.Web.SiteDefinitionRepository): holds the sites the host saves; the last saved one becomes SiteDefinition.Current.
using System.Collections.Generic;
using System.Linq;

namespace EPiServer.Web
{
    public class SiteDefinitionRepository : ISiteDefinitionRepository
    {
        private readonly List<SiteDefinition> _sites = new List<SiteDefinition>();

        public IEnumerable<SiteDefinition> List()
        {
            lock (_sites)
            {
                return _sites.ToList();
            }
        }

        public void Save(SiteDefinition site)
        {
            lock (_sites)
            {
                _sites.Remove(site);
                _sites.Add(site);
            }

            SiteDefinition.Current = site;
        }
    }
}
