/*
 * Read-only view of a Stopwatch's elapsed time; it never starts or stops it, so the passed-in
 * stopwatch's state decides the readings.
 */
using System;
using System.Diagnostics;

namespace Telrario.Common.Wrappers
{
    public class StopwatchWrap : IStopwatchWrap
    {
        private readonly Stopwatch _stopwatch;
        
        public StopwatchWrap(Stopwatch stopwatch)
        {
            _stopwatch = stopwatch;
        }

        public long ElapsedMilliseconds => _stopwatch.ElapsedMilliseconds;
        public TimeSpan Elapsed => _stopwatch.Elapsed;
    }
}
