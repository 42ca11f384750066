/*
 * Lists the site's names and hostnames; Run sends the hostnames to the licence check.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Licensing
{
    public interface ISiteProvider
    {
        IEnumerable<string> GetAllSites();

        IList<string> GetAllHostnames();
    }
}
