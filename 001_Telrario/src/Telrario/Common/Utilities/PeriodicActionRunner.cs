/*
 * Runs an action repeatedly on a System.Timers.Timer that fires once per arming: each tick runs
 * the action and then re-arms the timer unless Stop was called. The interval therefore counts from
 * the end of one run to the start of the next. Start, Stop and the tick handler share the stopped
 * flag and timer state under a lock on the timer.
 */
using System;
using System.Timers;

namespace Telrario.Common.Utilities
{
    public class PeriodicActionRunner : IDisposable
    {
        private readonly Timer _timer;
        private readonly Action _action;
        private bool _isStopped;

        public PeriodicActionRunner(Action action, int repeatIntervalMs, bool startImmediately = true)
        {
            _action = action;

            // With AutoReset off, runs cannot overlap; for a 1000 ms interval and a 300 ms action,
            // runs start at about 1000, 2300 and 3600 ms.
            _timer = new Timer
            {
                Enabled =  false,
                AutoReset = false,
                Interval = repeatIntervalMs
            };
            _timer.Elapsed += TimerOnElapsed;

            if (startImmediately)
            {
                _timer.Start();
            }
        }

        /// <summary>
        /// The cast drops fractions of a millisecond.
        /// </summary>
        public PeriodicActionRunner(Action action, TimeSpan repeatInterval, bool startImmediately = true)
        : this(action, (int)repeatInterval.TotalMilliseconds, startImmediately)
        {
        }

        public void Start()
        {
            lock (_timer)
            {
                _isStopped = false;
                // Stopping first makes an already running timer restart its countdown from zero.
                _timer.Stop();
                _timer.Start();
            }
        }

        public void Stop()
        {
            // Recorded even while the action runs and the timer is disabled, so the handler does
            // not re-arm it afterwards.
            lock (_timer)
            {
                _isStopped = true;
            }

            if (!_timer.Enabled)
            {
                return;
            }

            lock (_timer)
            {
                if (_timer.Enabled)
                {
                    _timer.Stop();
                }
            }
        }

        private void TimerOnElapsed(object sender, ElapsedEventArgs e)
        {
            _action();

            // An enabled timer here means Start was called during the action and has already
            // re-armed it.
            if (_timer.Enabled)
            {
                return;
            }

            // Stop called while the action was running leaves the timer stopped.
            lock (_timer)
            {
                if (!_timer.Enabled && !_isStopped)
                {
                    _timer.Start();
                }
            }
        }

        public void Dispose()
        {
            _timer.Elapsed -= TimerOnElapsed;
            _timer.Dispose();
        }
    }
}
