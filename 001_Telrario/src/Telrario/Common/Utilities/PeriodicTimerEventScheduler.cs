/*
 * Raises ScheduledEvent every given number of milliseconds through a PeriodicActionRunner, passing
 * one shared EventArgs instance. Stop pauses the current runner and Dispose tears it down.
 */
using System;

namespace Telrario.Common.Utilities
{
    public class PeriodicTimerEventScheduler : IPeriodicTimerEventScheduler, IDisposable
    {
        private static readonly EventArgs EmptyEventArgs = new EventArgs();

        private PeriodicActionRunner _periodicEventTimer;
        private bool _isStopping;

        public event EventHandler ScheduledEvent;

        /// <summary>
        /// Each call disposes the previous runner, if any, and creates a new one.
        /// </summary>
        public void Start(int intervalMs)
        {
            _periodicEventTimer?.Dispose();
            _periodicEventTimer = new PeriodicActionRunner(TimeElapsed, intervalMs);
        }

        public void Stop()
        {
            _periodicEventTimer?.Stop();
        }

        private void TimeElapsed()
        {
            if (_isStopping)
            {
                return;
            }

            ScheduledEvent?.Invoke(this, EmptyEventArgs);
        }

        public void Dispose()
        {
            // Set before disposing so a tick already in progress does not raise the event after
            // disposal.
            _isStopping = true;
            _periodicEventTimer?.Dispose();
        }
    }
}
