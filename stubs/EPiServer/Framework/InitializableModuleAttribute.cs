// Stand-in for EPiServer CMS (EPiServer.Framework.InitializableModuleAttribute): marks a class the initialization engine runs.
using System;

namespace EPiServer.Framework
{
    [AttributeUsage(AttributeTargets.Class)]
    public class InitializableModuleAttribute : Attribute
    {
    }
}
