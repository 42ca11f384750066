// Stand-in for EPiServer CMS (EPiServer.Framework.Initialization.InitializationEngine): what the initialization modules get at start-up.
using EPiServer.ServiceLocation;

namespace EPiServer.Framework.Initialization
{
    public class InitializationEngine
    {
        public InitializationEngine(IServiceLocator locator)
        {
            Locate = new ServiceLocationHelper(locator);
        }

        public ServiceLocationHelper Locate { get; }
    }
}
