// Stand-in for EPiServer CMS (EPiServer.Scheduler.ScheduledJobBase): a scheduled job; keeps its last status for the host.
using System;

namespace EPiServer.Scheduler
{
    public abstract class ScheduledJobBase
    {
        public event Action<string> StatusChanged;

        public string LastStatus { get; private set; }

        public abstract string Execute();

        protected void OnStatusChanged(string statusMessage)
        {
            LastStatus = statusMessage;
            StatusChanged?.Invoke(statusMessage);
        }
    }
}
