using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Licensing;
using Prinerio.Storefront.Connector.Logging;
using EPiServer.Web;
using log4net;

namespace Prinerio.Storefront.Connector.Epi
{
    internal class SiteProvider : ISiteProvider
    {
        private readonly ISiteDefinitionRepository _siteDefinitionRepository;
        private readonly ILog _log;
        public SiteProvider(ISiteDefinitionRepository siteDefinitionRepository, IStorefrontLoggerFactory loggerFactory)
        {
            if (siteDefinitionRepository == null)
            {
                throw new ArgumentNullException("siteDefinitionRepository");
            }

            if (loggerFactory == null)
            {
                throw new ArgumentNullException("loggerFactory");
            }

            _siteDefinitionRepository = siteDefinitionRepository;
            // Only the progress log is kept from the factory; the parse warnings are written
            // there.
            _log = loggerFactory.ProgressLog;
        }

        public IEnumerable<string> GetAllSites()
        {
            return _siteDefinitionRepository.List().Select(x => x.Name);
        }

        public IList<string> GetAllHostnames()
        {
            var hostnames = new List<string>();

            foreach (var site in _siteDefinitionRepository.List())
            {
                foreach (var host in site.Hosts)
                {
                    var hostName = host.Name.ToLower().Replace("www.", string.Empty);

                    // A scheme is added because Uri needs an absolute URI before Host can be read.
                    if (!hostName.StartsWith("http://") &&
                        !hostName.StartsWith("https://"))
                    {
                        hostName = "http://" + hostName;
                    }

                    string parsedHost;

                    try
                    {
                        // Uri.Host drops any port or path, so two hosts that differ only by port
                        // produce the same entry twice.
                        parsedHost = new Uri(hostName).Host;
                    }
                    catch (UriFormatException)
                    {
                        _log.WarnFormat("Hostname {0} in site definition could not be parsed to a valid uri and is therefore not valid for license validation", host.Name);
                        continue;
                    }

                    hostnames.Add(parsedHost);
                }
            }

            return hostnames;
        }
    }
}
