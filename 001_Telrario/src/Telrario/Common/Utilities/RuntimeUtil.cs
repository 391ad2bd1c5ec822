using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Telrario.Common.Wrappers;

namespace Telrario.Common.Utilities
{
    /// <summary>
    /// Utility for helping to understand various runtime environments that Telrario agents run under.
    /// Use this class only to help the app be nicer to work in differing contexts. Please don't use
    /// this class to work around bugs that would be otherwise solved by taking a new dependency.
    /// </summary>
    public class RuntimeUtil : IRuntimeUtil
    {
        public bool X64BitProcess { get; }

        public bool X64BitOperatingSystem { get; }

        public bool AzureEnvironment { get; }

        public bool IisOnly { get; }

        public bool InsideAgentService { get; }

        public bool NetCore { get; }

        public string NetCoreVersion { get; }

        public bool NetFramework { get; }

        public bool OsLinux { get; }

        public bool OsMacOsx { get; }

        public bool OsWindows { get; }

        public string CommonAssemblyDirectory { get; }

        public RuntimeUtil(IProcessWrap process, IEnvironmentWrap environmentWrap)
        {
            // Every property is computed once here and never changes for the life of the instance.
            X64BitProcess = Environment.Is64BitProcess;
            X64BitOperatingSystem = Environment.Is64BitOperatingSystem;
            AzureEnvironment = DiscoverIsAzureEnvironment(environmentWrap);
            IisOnly = DiscoverIsIisOnly(environmentWrap);
            
            InsideAgentService = DiscoverIsInsideAgentService(process);
            NetCore = DiscoverIsNetCore();
            NetCoreVersion = DiscoverNetCoreVersion(NetCore);
            // NetCore and NetFramework both come from the file name of the assembly that defines
            // object, so at most one of them is true; a different core library name leaves both
            // false.
            NetFramework = DiscoverIsNetFramework();
            OsLinux = DiscoverIsOsLinux();
            OsMacOsx = DiscoverIsOsMacOsx();
            OsWindows = DiscoverIsOsWindows();
            CommonAssemblyDirectory = DiscoverCommonAssemblyDirectory(NetFramework);
        }

        /// <summary>
        /// Discovers whether the agent expects to be running within Azure, merely
        /// by the presence of an environment variable.
        /// </summary>
        /// <param name="environment">Environment to read from (mockable for testing)</param>
        /// <returns>Whether we are running Azure context.</returns>
        public static bool DiscoverIsAzureEnvironment(IEnvironmentWrap environment)
        {
            // Any non-empty WEBSITE_SITE_NAME counts as Azure; AzureDev must be exactly "1", so
            // "true" or " 1" does not count.
            if (!String.IsNullOrEmpty(environment.GetEnvironmentVariable("WEBSITE_SITE_NAME")))
            {
                // You can't really set this environment variable yourself, but you can set the local one "AzureDev".
                return true;
            }

            if (environment.GetEnvironmentVariable("AzureDev") == "1")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Discovers whether the agent expects to be running within IIS only, merely
        /// by the setting of an environment variable.
        /// </summary>
        /// <param name="environment">Environment to read from (mockable for testing)</param>
        /// <returns>Whether we are running IIS only context.</returns>
        public static bool DiscoverIsIisOnly(IEnvironmentWrap environment)
        {
            // Only text that bool.TryParse accepts as true, such as "true" or "True", enables
            // IIS-only; unset, empty or unparseable values all give false.
            return bool.TryParse(environment.GetEnvironmentVariable(TelrarioDirectoryProvider.TelrarioIisOnly), out var iisOnly) && iisOnly;
        }

        /// <summary>
        /// Discovers whether we're insides the Telrario Agent Service Windows Service, merely
        /// by opening the current executable file name.
        /// </summary>
        /// <param name="process">Execution Context (mockable for testing)</param>
        /// <returns>Whether we're inside Telrario Agent Service.</returns>
        public static bool DiscoverIsInsideAgentService(IProcessWrap process)
        {
            try
            {
                // The process object is disposed after its name is read.
                using (var currentProcess = process.GetCurrentProcess())
                {
                    // Both spellings are accepted, with and without ".exe", ignoring case.
                    return String.Equals("DotnetAgentService.exe", currentProcess.ProcessName, StringComparison.OrdinalIgnoreCase) ||
                           String.Equals("DotnetAgentService", currentProcess.ProcessName, StringComparison.OrdinalIgnoreCase);
                }
            }
            catch
            {
                // Not sure under what conditions we'll fail to detect the running process name.
                return true;
            }
        }

        /// <summary>
        /// Attempts to determine if a runtime is itself .NET Core, or just running side by side with .NET Core.
        /// Based on the knowledge that "System.Private.CoreLib" is unique to .NET Core.
        /// </summary>
        /// <returns>True if "System.Private.CoreLib" was found as a loaded asesmbly; meaning the agent is running with the .NET Core runtime SKU.</returns>
        private static bool DiscoverIsNetCore()
        {
            // CodeBase is a file URI, so both slash kinds are split on and empty segments dropped;
            // the last segment is the core library file name, for example
            // "System.Private.CoreLib.dll".
            var codeSegments = typeof(object).Assembly.CodeBase.Split(new[] {'/', '\\' }, StringSplitOptions.RemoveEmptyEntries);

            if (codeSegments.Length == 0)
            {
                return false;
            }

            return String.Compare(codeSegments[codeSegments.Length - 1], "System.Private.CoreLib.dll", StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Sequences through logic to attempt to discover the version of the core framework that the agent is operating on.
        /// </summary>
        /// <param name="isNetCore">True if this process is .NET Core, false if not.</param>
        /// <returns>The version string, or null if it's not .NET Core.</returns>
        private static string DiscoverNetCoreVersion(bool isNetCore)
        {
            if (!isNetCore)
            {
                return null;
            }

            var codeSegments = typeof(object).Assembly.CodeBase.Split(new[]{ '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);

            // The segment after "Microsoft.NETCore.App" is taken as the version; for example
            // ".../Microsoft.NETCore.App/2.1.0/System.Private.CoreLib.dll" gives "2.1.0". The
            // folder name is matched case-sensitively.
            int index = Array.IndexOf(codeSegments, "Microsoft.NETCore.App");

            // The index must be above zero and leave at least one segment after the version
            // segment, so a path ending right at the version folder is not used.
            if (index > 0 && index < codeSegments.Length - 2)
            {
                return codeSegments[index + 1];
            }

            // Could not identify version info from assembly code base strings, so check the entry assembly, if available.
            var entryAssembly = Assembly.GetEntryAssembly();

            // The entry assembly can be null, for example when the runtime is hosted natively, and
            // then no version is reported.
            var frameworkAttribute = entryAssembly?.GetCustomAttribute<TargetFrameworkAttribute>();

            var frameworkName = frameworkAttribute?.FrameworkName;
            
            if (string.IsNullOrEmpty(frameworkName))
            {
                return null;
            }

            // The version is everything after "Version=v" to the end; for example
            // ".NETCoreApp,Version=v2.1" gives "2.1".
            var match = Regex.Match(frameworkName, @"Version=v(.+)$");
            if (!match.Success)
            {
                return null;
            }

            return match.Groups[1].Value;
        }

        /// <summary>
        /// Attempts to determine if a runtime is .NET Framework, regardless of its version.
        /// Based on the knowledge that "mscorlib" is unique to .NET Framework.
        /// </summary>
        /// <returns>True if "mscorlib" was found as a loaded asesmbly; meaning the agent is running with the .NET Framework runtime SKU.</returns>
        private static bool DiscoverIsNetFramework()
        {
            var codeSegments = typeof(object).Assembly.CodeBase.Split(new[]{ '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);

            if (codeSegments.Length == 0)
            {
                return false;
            }

            return String.Compare(codeSegments[codeSegments.Length - 1], "mscorlib.dll", StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Attempts to determine whether the server is running Linux, macOS, or Windows OS.
        /// Based on the runtimeInformation.
        /// </summary>
        /// <returns>True if the server is running with Linux.</returns>
        private static bool DiscoverIsOsLinux()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
        }

        /// <summary>
        /// Attempts to determine whether the server is running Linux, macOS, or Windows OS.
        /// Based on the runtimeInformation.
        /// </summary>
        /// <returns>True if the server is running with macOS.</returns>
        private static bool DiscoverIsOsMacOsx()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
        }

        /// <summary>
        /// Attempts to determine whether the server is running Linux, macOS, or Windows OS.
        /// Based on the runtimeInformation.
        /// </summary>
        /// <returns>True if the server is running with Windows OS.</returns>
        private static bool DiscoverIsOsWindows()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        }

        /// <summary>
        /// Determines the directory which other agent assemblies can be found with,
        /// within the overall /bin/ path of the agent.
        /// Handles the Azure special case where the path contains URL encoded spaces.
        /// </summary>
        /// <param name="netFramework">Whether this is executing in technical .NET Framework context or not (including Azure all).</param>
        /// <returns>Path to the directory the agent assemblies are located in.</returns>
        private static string DiscoverCommonAssemblyDirectory(bool netFramework)
        {
            // Attempt to locate the "common" assemblies relative to the currently executing assembly.
            // Under Azure, CodeBase file:/// path must be un-encoded before passing to Path.GetDirectoryName
            // as GetDirectoryName does not understand LONG paths with WinApi semantics.
            var currentAssembly = Assembly.GetExecutingAssembly();
            // The unescaping path is taken only on .NET Framework and only when the CodeBase holds
            // an encoded space; otherwise Location is used directly.
            if (netFramework && currentAssembly.CodeBase.Contains("%20"))
            {
                try
                {
                    var builder = new UriBuilder(currentAssembly.CodeBase);
                    // Taking the UriBuilder path and unescaping it turns "%20" back into spaces
                    // before the directory is cut off.
                    return Path.GetDirectoryName(Uri.UnescapeDataString(builder.Path));
                }
                catch
                {
                    // FALL THROUGH to the non-Azure derivation handling below.
                }
            }

            return Path.GetDirectoryName(currentAssembly.Location);
        }
    }
}
