using System;

namespace Telrario.Common.Utilities
{
    public interface IPeriodicTimerEventScheduler
    {
        event EventHandler ScheduledEvent;

        void Start(int intervalMs);

        void Stop();
    }
}
