// Stand-in for EPiServer CMS (EPiServer.Framework.IInitializableModule): a module the site's initialization engine runs at start-up.
using EPiServer.Framework.Initialization;

namespace EPiServer.Framework
{
    public interface IInitializableModule
    {
        void Initialize(InitializationEngine context);

        void Uninitialize(InitializationEngine context);
    }
}
