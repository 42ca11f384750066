// Stand-in for EPiServer CMS (EPiServer.DataAccess.SaveAction): how content is saved (the in-memory store keeps one version).
using System;

namespace EPiServer.DataAccess
{
    [Flags]
    public enum SaveAction
    {
        Publish = 1,
        ForceCurrentVersion = 2,
        SkipValidation = 4
    }
}
