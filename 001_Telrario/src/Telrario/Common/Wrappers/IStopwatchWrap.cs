/*
 * Elapsed time, as whole milliseconds or as a TimeSpan.
 */
using System;

namespace Telrario.Common.Wrappers
{
    public interface IStopwatchWrap
    {
        long ElapsedMilliseconds { get; }
        TimeSpan Elapsed { get; }
    }
}
