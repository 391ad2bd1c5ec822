/*
 * Reads the file version of the profiler DLL loaded into the current process from that module's
 * file version info. GetVersion skips the lookup on Linux and otherwise computes the value once
 * through a Lazy, so later calls reuse the first result, null included. GetProfilerModule picks
 * the expected file name from the runtime and bitness, then looks for an exact, case-insensitive
 * match among the process modules. GetAllTelrarioProfilers instead rescans the modules on every
 * call and reports each one whose name starts with the profiler prefix. Failures are logged and
 * become null or an empty list rather than exceptions.
 */
using System;
using System.Linq;
using NLog;
using Telrario.Common.Logs;
using Telrario.Common.Wrappers;
using System.Collections.Generic;

namespace Telrario.Common.Utilities
{
	public class ProfilerVersionProvider : IProfilerVersionProvider
	{
		/// <summary>
		/// Built once in the constructor; because GetVersionNoCache catches its own exceptions, a
		/// failed lookup is cached as null and is never retried.
		/// </summary>
		private readonly Lazy<Version> _cache;

		private static readonly ILogger Logger = NLogManager.CreateLogger(nameof(ProfilerVersionProvider));
        private readonly IProcessWrap _processWrap;
        private readonly IRuntimeUtil _runtimeUtil;

        public ProfilerVersionProvider(IRuntimeUtil runtimeUtil, IProcessWrap processWrap)
		{
			_runtimeUtil = runtimeUtil;
            _cache = new Lazy<Version>(GetVersionNoCache);
            _processWrap = processWrap;
        }

		public Version GetVersion()
		{
			// On Linux the Lazy is never touched, so no process scan happens at all.
			if (!_runtimeUtil.OsLinux) // our profiler doesn't load with linux yet
			{
				return _cache.Value;
			}

			return null;
		}

		private Version GetVersionNoCache()
		{
			try
			{
				using var process = _processWrap.GetCurrentProcess();
				var profilerModule = GetProfilerModule(process);
				var fileVersionInfo = profilerModule?.FileVersionInfo;
				if (fileVersionInfo == null)
				{
					return null; // non-CLR process
				}
				return new Version(fileVersionInfo.FileMajorPart,
						fileVersionInfo.FileMinorPart,
						fileVersionInfo.FileBuildPart,
						fileVersionInfo.FilePrivatePart);
			}
            catch (Exception e)
			{
				Logger.Warn(e, "Error attempting to find 'TelrarioProfiler' module in the current process.");
			}

			return null;
		}

		private IProcessModuleWrap GetProfilerModule(IProcessInfo processInfo)
		{
            string profilerName = GetProfilerName();

            // Idle (id 0) and System (id 4) are matched by both name and id, so another process
            // merely named Idle or System is still scanned.
            if ((processInfo.ProcessName.Equals("Idle", StringComparison.OrdinalIgnoreCase) && processInfo.Id == 0) ||
                (processInfo.ProcessName.Equals("System", StringComparison.OrdinalIgnoreCase) && processInfo.Id == 4))
            {
                Logger.Warn($"Loaded into '{processInfo.ProcessName}', which does not have modules.");
                return null;
            }

            try
            {
                // Returns null when no module matches; modules with a null name are skipped before
                // the comparison.
                return processInfo.Modules.FirstOrDefault(x => x.ModuleName != null &&
                        x.ModuleName.Equals(profilerName, StringComparison.OrdinalIgnoreCase));
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                Logger.Debug(ex, $"Process '{processInfo.ProcessName}' may not have modules.");
                //probably a 32/64 bit process, which doesn't have certain permissions we require
                return null;
            }
		}

        public List<ProfilerVersionInfo> GetAllTelrarioProfilers()
        {
            try
            {
                List<ProfilerVersionInfo> profilers = new List<ProfilerVersionInfo>();
                
                using var process = _processWrap.GetCurrentProcess();
                // Prefix match, so both the bitness-specific and the plain file names are
                // reported, each with its own version.
                var modules = process.Modules.Where(x =>!string.IsNullOrEmpty(x.ModuleName) && x.ModuleName.StartsWith("TelrarioProfiler", StringComparison.OrdinalIgnoreCase));
                foreach(var module in modules)
                {
                    var fileVersionInfo = module?.FileVersionInfo;
                    if (fileVersionInfo != null)
                    {
                        ProfilerVersionInfo p = new ProfilerVersionInfo(module.ModuleName, new Version(fileVersionInfo.FileMajorPart,
                                fileVersionInfo.FileMinorPart,
                                fileVersionInfo.FileBuildPart,
                                fileVersionInfo.FilePrivatePart));
                        profilers.Add(p);
                    }
                }
                return profilers;
            }
            catch (Exception e)
            {
                Logger.Warn(e, $"Error attempting to find 'TelrarioProfiler' module in the current process.");
            }

            // An empty list on failure too, as when enumeration works but finds nothing.
            return new List<ProfilerVersionInfo>();
        }


        private string GetProfilerName()
		{
			// On .NET Framework the file name carries the process bitness; other runtimes use a
			// single name.
			if (_runtimeUtil.NetFramework)
			{
				return _runtimeUtil.X64BitProcess ? "TelrarioProfiler-64.dll" : "TelrarioProfiler-32.dll";
			}
			else
			{
				return "TelrarioProfiler.dll";
			}
		}
	}
}
