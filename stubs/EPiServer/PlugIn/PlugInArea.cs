// Stand-in for EPiServer CMS (EPiServer.PlugIn.PlugInArea): where a plug-in shows.
using System;

namespace EPiServer.PlugIn
{
    [Flags]
    public enum PlugInArea
    {
        None = 0,
        AdminMenu = 1,
        ActionWindow = 2
    }
}
