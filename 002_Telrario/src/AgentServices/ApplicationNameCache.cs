/*
 * Keeps a thread-safe map from physical path to application name and raises an event after each
 * write, so other components can follow name changes.
 */
using Telrario.Common.Logs;
using NLog;
using System;
using System.Collections.Concurrent;

namespace Telrario.AgentServices
{
    public class ApplicationNameCache : IApplicationNameCache
    {
        public event EventHandler<ApplicationNameCacheUpdatedArg> ApplicationNameCacheUpdated;

        private static readonly ILogger Logger =
            NLogManager.CreateLogger("ApplicationNameCache");

        private readonly ConcurrentDictionary<string, string> _applicationNames =
            new ConcurrentDictionary<string, string>();

        public void SetName(string physicalPath, string name)
        {
            // Setting an existing path overwrites its name rather than failing.
            _applicationNames[physicalPath] = name;
            // The event is raised on the caller's thread, after the value is stored; with no
            // subscribers nothing is raised.
            ApplicationNameCacheUpdated?.Invoke(this, new ApplicationNameCacheUpdatedArg(physicalPath, name));
        }

        public string GetName(string physicalPath)
        {
            var cachedAppNameExists = _applicationNames.TryGetValue(physicalPath, out var value);
            if (cachedAppNameExists)
            {
                Logger.Debug(() =>
                    $"ApplicationNameCache.GetName - cached name found - physicalPath: {physicalPath}, value: {value}");
                return value;
            }

            Logger.Debug(() =>
                $"ApplicationNameCache.GetName - no cached name found - physicalPath: {physicalPath}");
            // Null, not an empty string, signals that the path has no entry.
            return null;
        }
    }
}
