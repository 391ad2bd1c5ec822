using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using NLog;
using Telrario.Common.Logs;
using Telrario.Common.Wrappers;

namespace Telrario.Common.Utilities
{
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

		/// <summary>
		/// Order matters: NetCoreVersion reads NetCore and CommonAssemblyDirectory reads
		/// NetFramework, so those must be set first.
		/// </summary>
		public RuntimeUtil(IProcessWrap process, IEnvironmentWrap environmentWrap)
		{
			X64BitProcess = Environment.Is64BitProcess;
			X64BitOperatingSystem = Environment.Is64BitOperatingSystem;
			OsMacOsx = DiscoverIsOsMacOsx();
			OsLinux = DiscoverIsOsLinux();
			AzureEnvironment = DiscoverIsAzureEnvironment(environmentWrap);
			IisOnly = DiscoverIsIisOnly(environmentWrap);
			OsWindows = DiscoverIsOsWindows();
			InsideAgentService = DiscoverIsInsideAgentService(process);
			NetCore = DiscoverIsNetCore();
			NetCoreVersion = DiscoverNetCoreVersion(NetCore);
			NetFramework = DiscoverIsNetFramework();
			CommonAssemblyDirectory = DiscoverCommonAssemblyDirectory(NetFramework);
		}

		public static bool DiscoverIsAzureEnvironment(IEnvironmentWrap environment)
		{
			if (!string.IsNullOrEmpty(environment.GetEnvironmentVariable("WEBSITE_SITE_NAME"))) // app service
			{
				return true;
			}

			// Unlike WEBSITE_SITE_NAME, which counts when non-empty, this counts only when it is
			// exactly "1".
			if (environment.GetEnvironmentVariable("AzureDev") == "1") // app service
			{
				return true;
			}

			return false;
		}

		public static bool DiscoverIsIisOnly(IEnvironmentWrap environment)
		{
			var iisOnlyEnvironmentVariable = environment.GetEnvironmentVariable("TELRARIO_IIS_ONLY");

			// A missing or unparsable value gives false; bool.TryParse ignores case, so "TRUE"
			// also gives true.
			bool.TryParse(iisOnlyEnvironmentVariable, out var iisOnly);

			return iisOnly;
		}

		public static bool DiscoverIsInsideAgentService(IProcessWrap process)
		{
			try
			{
				using (var currentProcess = process.GetCurrentProcess())
				{
					return string.Equals("DotnetAgentService.exe", currentProcess.ProcessName,
							StringComparison.OrdinalIgnoreCase)
						|| string.Equals("DotnetAgentService", currentProcess.ProcessName,
							StringComparison.OrdinalIgnoreCase);
                }
            }
			catch
			{
				// If the process name cannot be read, the code assumes it is inside the agent
				// service.
				return true;
			}
		}

		private static bool DiscoverIsNetCore()
		{
			// The file name of the assembly defining object tells the runtime:
			// System.Private.CoreLib.dll here, mscorlib.dll for Framework; anything else leaves
			// both false.
			string[] assemblyPathSegments = typeof(object)
                .Assembly.CodeBase.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);

            return (assemblyPathSegments.Length != 0 &&
                string.Compare(assemblyPathSegments[assemblyPathSegments.Length - 1], "System.Private.CoreLib.dll", StringComparison.OrdinalIgnoreCase) == 0);
        }

		/// <summary>
		/// Identifies the .NET Core version of an application. Implementatino is derived from Core 2.0;
		/// may not work on other versions.
		/// Resulting version is the version of Microsoft.NETCore.App that is actually loaded.
		/// </summary>
		private static string DiscoverNetCoreVersion(bool isNetCore)
		{
			if (!isNetCore)
			{
				return null;
			}

			var paths = typeof(object).Assembly.CodeBase.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);

			// What follows is a heuristic that appears to work well in most cases:
			// Look for the first occurrence of the Microsoft.NETCore.App path component(s). If the following path
			// component(s) look like a version then we've identified the version. Otherwise check for a
			// TargetFramework like ".NETCoreApp,Version=v2.0" and return the version component thereof.
			var n = Array.IndexOf(paths, "Microsoft.NETCore.App");
			// Needs a segment before the match and at least two after it, the version then the
			// file name, e.g. .../Microsoft.NETCore.App/2.0.5/System.Private.CoreLib.dll gives
			// "2.0.5".
			if (n > 0 && n < paths.Length - 2)
			{
				return paths[n + 1];
			}

			var targetFrameworkName = Assembly.GetEntryAssembly()?.GetCustomAttribute<TargetFrameworkAttribute>()?.FrameworkName;
			if (!string.IsNullOrEmpty(targetFrameworkName))
			{
				// ".NETCoreApp,Version=v2.0" gives "2.0".
				var targetFrameworkMatch = Regex.Match(targetFrameworkName, @"Version=v(.+)$");
				if (targetFrameworkMatch.Success)
				{
					return targetFrameworkMatch.Groups[1].Value;
				}
			}

			// Null when neither the path nor the entry assembly attribute yields a version; the
			// entry assembly itself may be null.
			return null;
		}

		private static bool DiscoverIsNetFramework()
		{
            string[] assemblyPathSegments = typeof(object).
                Assembly.CodeBase.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);

            return (assemblyPathSegments.Length != 0 &&
                string.Compare(assemblyPathSegments[assemblyPathSegments.Length - 1], "mscorlib.dll", StringComparison.OrdinalIgnoreCase) == 0);
        }

        private static bool DiscoverIsOsLinux()
		{
            return RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
        }

        private static bool DiscoverIsOsMacOsx()
		{
            return RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
        }

        private static bool DiscoverIsOsWindows()
		{
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        }

		private static string DiscoverCommonAssemblyDirectory(bool netFramework)
		{
			var assembly = Assembly.GetExecutingAssembly();

			// if this is .net, the assembly is available from both the GAC and our directory;
			// the easiest way to distinguish between them is to check for %20 (i.e. space) in
			// the path to our directory.
			if (netFramework && !assembly.CodeBase.Contains("%20"))
			{
				// to be extra safe wrap everything in try-catch and gracefully fallback to
				// other methods below
				try
				{
					var uriBuilder = new UriBuilder(assembly.CodeBase);
					// CodeBase is a URI, so escaped characters must be unescaped to get a usable
					// file system path.
					return Path.GetDirectoryName(Uri.UnescapeDataString(uriBuilder.Path));
				}
				catch
				{
					// fallback below
				}
			}

			// Used on .NET Core, when the CodeBase contains %20, or when the URI parse above
			// throws.
			return Path.GetDirectoryName(assembly.Location);
		}
	}
}
