/*
 * Declares one profiler Version and a list of ProfilerVersionInfo entries for Telrario profilers.
 */
using System;
using System.Collections.Generic;

namespace Telrario.Common.Utilities
{
    public interface IProfilerVersionProvider
    {
        Version GetVersion();

        List<ProfilerVersionInfo> GetAllTelrarioProfilers();
    }
}
