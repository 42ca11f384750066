// Stand-in for EPiServer CMS (EPiServer.Scheduler.ScheduledJobBase): a scheduled job; reports its status to the host.
using System;

namespace EPiServer.Scheduler
{
    public abstract class ScheduledJobBase
    {
        public event Action<string> StatusChanged;

        public abstract string Execute();

        protected void OnStatusChanged(string statusMessage)
        {
            StatusChanged?.Invoke(statusMessage);
        }
    }
}
