using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Telrario.Common.Logs;
using Telrario.Common.Wrappers;
using NLog;

namespace Telrario.Common.Utilities
{
    /// <summary>
    /// A Provider for finding out the version of Telrario's profiler.
    /// </summary>
    public class ProfilerVersionProvider : IProfilerVersionProvider
    {
        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly ILogger Logger = NLogManager.CreateLogger("ProfilerVersionProvider");

        private readonly IProcessWrap _processWrap;

        private readonly Lazy<Version> _cache;

        private readonly IRuntimeUtil _runtimeUtil;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="runtimeUtil">Utility to help with runtime context.</param>
        /// <param name="processWrap">Process wrapper for mocking.</param>
        public ProfilerVersionProvider(IRuntimeUtil runtimeUtil, IProcessWrap processWrap)
        {
            _runtimeUtil = runtimeUtil;
            _processWrap = processWrap;
            // The version is read from the process modules at most once per instance; every later
            // GetVersion call returns the first result, including null, so a profiler module
            // loaded later is not picked up.
            _cache = new Lazy<Version>(GetVersionNoCache);
        }

        /// <summary>
        /// Gets the version of the current Telrario profiler.
        /// </summary>
        /// <returns>The version of the profiler. May be null if one isn't detected.</returns>
        public Version GetVersion()
        {
            // On Linux the module lookup is never attempted and null is always returned, whatever
            // the cache would hold.
            if (!_runtimeUtil.OsLinux)
            {
                return _cache.Value;
            }

            return null;
        }
        
        /// <summary>
        /// Gets the version of the current Telrario profiler.
        /// </summary>
        /// <returns>The version of the profiler. May be null if one isn't detected.</returns>
        private Version GetVersionNoCache()
        {
            // Any failure while reading the process or its module list is logged and turned into a
            // null version, so callers must handle null rather than an exception.
            try
            {
                using var processInfo = _processWrap.GetCurrentProcess();
                var profilerModule = GetProfilerModule(processInfo);
                // A missing module leaves this null, and the method then returns null without
                // logging anything.
                var profilerInfo = profilerModule?.FileVersionInfo;

                if (profilerInfo != null)
                {
                    return new Version(
                        profilerInfo.FileMajorPart,
                        profilerInfo.FileMinorPart,
                        profilerInfo.FileBuildPart,
                        profilerInfo.FilePrivatePart);
                }
            }
            catch (Exception e)
            {
                Logger.Warn(e, $"Error attempting to find 'TelrarioProfiler' module in the current process.");
            }
            
            return null;
        }

        private IProcessModuleWrap GetProfilerModule(IProcessInfo processInfo)
        {
            var profilerName = GetProfilerName();

            // Process 0 named Idle and process 4 named System are matched by both name and id
            // together; a user process that happens to be called System with another id still gets
            // its modules searched.
            if ((processInfo.ProcessName.Equals("Idle", StringComparison.OrdinalIgnoreCase) && processInfo.Id == 0) ||
                (processInfo.ProcessName.Equals("System", StringComparison.OrdinalIgnoreCase) && processInfo.Id == 4))
            {
                Logger.Warn($"Loaded into '{processInfo.ProcessName}', which does not have modules.");
                return null;
            }

            try
            {
                // Only the exact file name for this runtime and bitness matches, ignoring case;
                // the first match wins if several modules carry that name.
                return processInfo.Modules.FirstOrDefault(
                    x => x.ModuleName != null && x.ModuleName.Equals(profilerName, StringComparison.OrdinalIgnoreCase));
            }
            catch (Win32Exception ex)
            {
                // Reading the module list can throw Win32Exception for processes whose modules
                // cannot be enumerated; that case is logged at debug level only.
                Logger.Debug(ex, $"Process '{processInfo.ProcessName}' may not have modules.");
                return null;
            }
        }

        /// <summary>
        /// Gets all currently running Telrario profilers. May be empty list if absolutely none were found.
        /// </summary>
        /// <returns>List of all currently running Telrario profilers. May be empty list if absolutely none were found.</returns>
        public List<ProfilerVersionInfo> GetAllTelrarioProfilers()
        {
            try
            {
                List<ProfilerVersionInfo> profilers = new List<ProfilerVersionInfo>();

                using var processInfo = _processWrap.GetCurrentProcess();
                var modules = processInfo.Modules;

                // The prefix match takes every profiler flavour, for example both the 32-bit and
                // the 64-bit file, unlike GetVersion, which looks for a single exact name.
                var telrarioModules = modules.Where(x => x.ModuleName != null && x.ModuleName.StartsWith("TelrarioProfiler", StringComparison.OrdinalIgnoreCase));
                foreach(var module in telrarioModules)
                {
                    var profilerInfo = module?.FileVersionInfo;
                    if (profilerInfo is null)
                    {
                        continue;
                    }
                    var telrarioProfiler = new ProfilerVersionInfo(
                        module.ModuleName,
                        new Version(
                        profilerInfo.FileMajorPart,
                        profilerInfo.FileMinorPart,
                        profilerInfo.FileBuildPart,
                        profilerInfo.FilePrivatePart));
                    profilers.Add(telrarioProfiler);
                }

                return profilers;
            }
            catch (Exception e)
            {
                Logger.Warn(e, $"Error attempting to find 'TelrarioProfiler' module in the current process.");
            }

            return new List<ProfilerVersionInfo>();
        }

        // Just keeping this a little dry by going through a function.
        private string GetProfilerName()
        {
            // The .NET Framework check comes first, so the unsuffixed name is used there on either
            // bitness; the -64 and -32 suffixes apply only outside .NET Framework.
            if (_runtimeUtil.NetFramework)
            {
                return "TelrarioProfiler.dll";
            }

            if (_runtimeUtil.X64BitProcess)
            {
                return "TelrarioProfiler-64.dll";
            }

            return "TelrarioProfiler-32.dll";
        }
    }
}
