// Stand-in for EPiServer CMS (EPiServer.Security.AccessLevel): access required for an operation (not checked in memory).
namespace EPiServer.Security
{
    public enum AccessLevel
    {
        /// <summary>
        /// Only NoAccess is defined in this stub; EPiServer's AccessLevel also has Read, Edit,
        /// Publish and more.
        /// </summary>
        NoAccess = 0
    }
}
