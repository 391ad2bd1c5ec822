/*
 * A one-shot threading timer backs the debounce. The constructor creates it disarmed, and each
 * Invoke re-arms it.
 */
using System;
using System.Threading;

namespace Telrario.Common
{
    /// <inheritdoc />
    public class DebounceAction : IDebounceAction
    {
        private readonly Action _action;
        private readonly int _milliseconds;
        private readonly Timer _timer;

        public DebounceAction(Action action, int milliseconds)
        {
            _action = action;
            _milliseconds = milliseconds;
            // With both due time and period set to Infinite, the timer starts stopped, and after
            // it fires it stays stopped until the next Invoke.
            _timer = new Timer(_ => _action(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public void Invoke() => _timer.Change(_milliseconds, Timeout.Infinite);

        public void Dispose() => _timer.Dispose();
    }
}
