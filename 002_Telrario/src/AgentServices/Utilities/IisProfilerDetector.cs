using System;
using System.Diagnostics;
using System.Management;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Telrario.Common.Configurations;
using Telrario.Common.Logs;
using NLog;

namespace Telrario.AgentServices.Utilities
{
    /// <summary>
    /// Decides whether the agent's profiler may be applied to IIS, based on COR_* variables read
    /// from the running WAS process and two agent settings.
    /// </summary>
    public class IisProfilerDetector : IIisProfilerDetector
    {
        private static readonly ILogger Logger = NLogManager.CreateLogger("IisProfilerDetector");
        private const string WasServiceName = "WAS";
        private const string CorProfilerEnabledEnvironmentVariable = "COR_ENABLE_PROFILING";
        private const string CorProfilerEnvironmentVariable = "COR_PROFILER";
        private const string CorProfilerPathEnvironmentVariable = "COR_PROFILER_PATH";
        private const int WaitTimeInSeconds = 5;
        private readonly IConfiguration _configuration;

        public IisProfilerDetector(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Returns false only when another profiler is set on WAS and neither chaining nor override
        /// is enabled. Every lookup failure returns true, so the agent proceeds.
        /// </summary>
        public bool TryDetectConfiguredProfilers()
        {
            var overrideExistingProfiler = _configuration.GetBoolValue("agent.dotnet.skip_profiler_check");

            var profilerChainingEnabled = _configuration.GetBoolValue("agent.dotnet.enable_chaining");

            var processId = GetServiceProcessId(WasServiceName);

            // Zero covers a stopped, missing or timed-out WAS lookup.
            if (processId <= 0)
            {
                Logger.Info("Failed to find WAS Service processId. Skipping check for other profilers.");
                return true;
            }

            if (!TryGetProfilingVars(processId, out var profilerEnabledVal, out var profilerVal, out var profilerPathVal))
            {
                return true;
            }

            return CheckProfilingVars(profilerEnabledVal, profilerVal, profilerPathVal, overrideExistingProfiler, profilerChainingEnabled);
        }

        private static int GetServiceProcessId(string serviceName)
        {
            var processId = 0;
            try
            {
                using var iisService = new ServiceController(serviceName);
                // A stopped WAS has no process to inspect, so processId stays 0 and the check is
                // skipped.
                if (iisService.Status == ServiceControllerStatus.Stopped)
                {
                    Logger.Info("WAS is not running. The Telrario.NET profiler will be attached to WAS and restarted.");
                }
                else
                {
                    using (var tokenSource = new CancellationTokenSource())
                    {
                        var task = Task.Factory.StartNew(() =>
                        {
                            using var wmiService = new ManagementObject($"Win32_service.Name='{iisService.ServiceName}'")
                            {
                                Options =
                                {
                                    Timeout = new TimeSpan(0,0,WaitTimeInSeconds)
                                }
                            };

                            // WMI returns ProcessId as a uint; unboxing must go through uint
                            // before the int cast, or the unbox throws InvalidCastException.
                            processId = (int) (uint) wmiService.GetPropertyValue("ProcessId");
                        }, tokenSource.Token);

                        // Bounds the WMI query to WaitTimeInSeconds. On timeout, processId stays
                        // 0, so the caller skips the profiler check and returns true.
                        if (!task.Wait(new TimeSpan(0, 0, WaitTimeInSeconds)))
                        {
                            // Cancelling only signals the token. A task that has already started
                            // is not interrupted and can still write processId after this method
                            // returns.
                            tokenSource.Cancel();
                            Logger.Warn("Finding processId of WAS service via WMI timed out after {0} seconds.", WaitTimeInSeconds);
                        }
                    }
                }

                return processId;
            }
            catch (InvalidOperationException)
            {
                Logger.Info("WAS Service is not installed. Telrario.NET service will not attempt to attach to IIS.");
            }
            catch (AggregateException e)
            {
                // The WMI query failed inside the task (e.g. access denied); as on timeout,
                // processId 0 makes the caller skip the profiler check and return true.
                Logger.Warn(e, "Finding processId of WAS service via WMI failed.");
            }

            return 0;
        }

        /// <summary>
        /// Returns false when the WAS environment cannot be read; all three out values are then
        /// null. Otherwise each out value is null for a variable that is absent.
        /// </summary>
        private static bool TryGetProfilingVars(int processId, out string profilingEnabledVar, out string profilerVar, out string profilerPathVar)
        {
            using var wasProcess = Process.GetProcessById(processId);
            var wasEnvironment = ProcessEnvironment.TryReadEnvironmentVariables(wasProcess);
            if (wasEnvironment == null)
            {
                Logger.Error($"Error checking environment variables for WAS (process id {processId}). Telrario.NET will attempt to attach to IIS.");
                profilingEnabledVar = null;
                profilerVar = null;
                profilerPathVar = null;
                return false;
            }

            profilingEnabledVar = wasEnvironment[CorProfilerEnabledEnvironmentVariable];
            profilerVar = wasEnvironment[CorProfilerEnvironmentVariable];
            profilerPathVar = wasEnvironment[CorProfilerPathEnvironmentVariable];
            return true;
        }

        /// <summary>
        /// The checks run in a fixed order. Each earlier condition allows attaching before the
        /// configured settings are consulted, and chaining takes precedence over override.
        /// </summary>
        private static bool CheckProfilingVars(string profilingEnabledVar, string profilerVar, string profilerPathVar, bool overrideExistingProfiler, bool profilerChainingEnabled)
        {
            if (profilingEnabledVar == null)
            {
                Logger.Info("Profiling flag is not set in the WAS Environment. Telrario.NET will continue to restart and profile IIS.");
                return true;
            }

            // Only "0" and a case-insensitive "0x0" count as disabled; any other value, such as
            // "false", is treated as enabled.
            if (profilingEnabledVar == "0"
                || string.Equals(profilingEnabledVar, "0x0", StringComparison.OrdinalIgnoreCase))
            {
                Logger.Info("Profiling is disabled via COR_ENABLE_PROFILING: {0}, Telrario.NET will continue to restart and profile IIS.", profilingEnabledVar);
                return true;
            }

            // Profiling is considered active only when at least one of COR_PROFILER or
            // COR_PROFILER_PATH is non-blank.
            if ((profilerVar == null || string.IsNullOrWhiteSpace(profilerVar))
                    &&
                (profilerPathVar == null || string.IsNullOrWhiteSpace(profilerPathVar)))
            {
                Logger.Info("Profiling is enabled, but no profilers are set. Telrario.NET will continue to restart and profile IIS.");
                return true;
            }

            // If the profiler settings are currently set to the Telrario.NET profiler
            if (string.Equals(profilerVar, "{EFEB8EE0-6D39-4347-A5FE-4D0C88BC5BC1}"))
            {
                Logger.Info("Telrario.NET profiler detected. Telrario.NET will continue to restart and profile IIS.");
                return true;
            }

            // If the profiler chaining is on (value from agent.dotnet.enable_chaining = True)
            if (profilerChainingEnabled)
            {
                Logger.Info("Profiling is currently set for IIS. Because \"agent.dotnet.enable_chaining\"=true, the Telrario.NET service will continue and chain the current profiler. " +
                                             $"COR_ENABLE_PROFILING: {profilingEnabledVar}, COR_PROFILER: {profilerVar}, " +
                                             $"COR_PROFILER_PATH: {profilerPathVar}.");
                return true;
            }

            if (overrideExistingProfiler)
            {
                Logger.Info("Profiling is currently set for IIS. Because \"agent.dotnet.skip_profiler_check\"=true, the Telrario.NET service will continue and override the current profiler. " +
                            $"COR_ENABLE_PROFILING: {profilingEnabledVar}, COR_PROFILER: {profilerVar}, " +
                            $"COR_PROFILER_PATH: {profilerPathVar}.");
                return true;
            }

            Logger.Error("Profiling is currently set for IIS. The Telrario.NET service cannot start with another profiler attached to IIS. " +
                         $"COR_ENABLE_PROFILING: {profilingEnabledVar}, COR_PROFILER: {profilerVar}, " +
                         $"COR_PROFILER_PATH: {profilerPathVar}. You must disable the current profiler or set the " +
                         "\"agent.dotnet.enable_chaining\" setting to \"true\" in the agent configuration file.");
            return false;
        }
    }
}
