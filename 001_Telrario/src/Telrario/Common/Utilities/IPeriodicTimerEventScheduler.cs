/*
 * A disposable scheduler raising ScheduledEvent, started with an interval in milliseconds, then
 * stopped.
 */
using System;

namespace Telrario.Common.Utilities
{
    public interface IPeriodicTimerEventScheduler : IDisposable
    {
        event EventHandler ScheduledEvent;

        void Start(int intervalMs);

        void Stop();
    }
}
