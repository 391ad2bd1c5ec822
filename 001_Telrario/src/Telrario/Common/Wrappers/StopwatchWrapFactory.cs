/*
 * Hands out wrappers around stopwatches that are already running when returned.
 */
using System.Diagnostics;

namespace Telrario.Common.Wrappers
{
    public class StopwatchWrapFactory : IStopwatchWrapFactory
    {
        public IStopwatchWrap StartNew()
        {
            return new StopwatchWrap(Stopwatch.StartNew());
        }
    }
}
