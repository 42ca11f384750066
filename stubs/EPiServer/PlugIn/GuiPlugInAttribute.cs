// Stand-in for EPiServer CMS (EPiServer.PlugIn.GuiPlugInAttribute): marks an admin plug-in.
using System;

namespace EPiServer.PlugIn
{
    [AttributeUsage(AttributeTargets.Class)]
    public class GuiPlugInAttribute : Attribute
    {
        public string DisplayName { get; set; }

        public string Url { get; set; }

        public PlugInArea Area { get; set; }

        public int SortIndex { get; set; }
    }
}
