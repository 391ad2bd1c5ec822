using System;
using System.Collections.Concurrent;
using Telrario.AgentServices.Model;
using Telrario.Common.Logs;
using NLog;
using System.Text.RegularExpressions;

namespace Telrario.AgentServices
{
    /// <summary>
    /// Holds the servers and app pools found by the service. Server lookups go through one path
    /// normalisation, so a path that differs only in case or in the 32-bit inetsrv folder finds the
    /// same entry.
    /// </summary>
    public class ServiceData : IServiceData
    {
        // As of .NET 4.6.1 this messes up what we think are paths, so we can't reliably check against
        // this; instead, we need to replace it with the 'correct' path if present.
        private const string InetsrvPathX86 = "SYSWow64\\inetsrv\\w3wp.exe";
        private const string InetsrvPathNative = "System32\\inetsrv\\w3wp.exe";

        private static readonly ILogger Logger = NLogManager.CreateLogger("ServiceData");

        public ServerDefinition? IISFullServer { get; set; }

        public bool IsIISPresent { get; set; }

        public void AddServer(string serverExePath, ServerDefinition server)
        {
            var resolvedServerPath = ResolveX64VsX86IISIfNecessary(serverExePath);

            // A second registration under the same normalised path replaces the earlier
            // definition.
            Servers.AddOrUpdate(resolvedServerPath, server, (key, oldValue) => server);

            Logger.Info($"New server detected - {server}");
        }

        public ServerDefinition? GetServer(string serverExePath)
        {
            // Null or empty paths return null rather than reaching the normaliser, which would
            // throw on null.
            if (!string.IsNullOrEmpty(serverExePath))
            {
                var resolvedServerPath = ResolveX64VsX86IISIfNecessary(serverExePath);

                if (Servers.TryGetValue(resolvedServerPath, out var server))
                {
                    return server;
                }
            }

            return null;
        }

        private static string ResolveX64VsX86IISIfNecessary(string serverExePath)
        {
            // Only worker-process paths are rewritten, whatever the case of the executable name.
            if (serverExePath.EndsWith("w3wp.exe", StringComparison.OrdinalIgnoreCase))
            {
                // Example: "C:\Windows\SysWOW64\inetsrv\w3wp.exe" becomes
                // "C:\Windows\System32\inetsrv\w3wp.exe". Escaping keeps the backslashes literal.
                serverExePath = Regex.Replace(serverExePath, Regex.Escape(InetsrvPathX86), InetsrvPathNative, RegexOptions.IgnoreCase);
            }
            // Lowercasing makes keys case-insensitive. Both AddServer and GetServer use this, so
            // they must stay in step.
            return serverExePath.ToLower();
        }

        public ConcurrentDictionary<string, AppPoolInfo> AppPools { get; set; } = new ConcurrentDictionary<string, AppPoolInfo>();

        private ConcurrentDictionary<string, ServerDefinition> Servers { get; } = new ConcurrentDictionary<string, ServerDefinition>();
    }
}
