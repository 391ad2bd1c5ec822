/*
 * Checks the host operating system and web server environment and gathers the results into a
 * Platform value. Detect first rejects non-NT platforms and OS versions below the minimum, then
 * queries the IIS and IIS Express detectors. It treats their UserServicesException failures as
 * "not installed", and rejects IIS major versions 1 through 6. It finally reads the OS product
 * type from the registry and the installed .NET Framework version.
 */
using Telrario.AgentServices.Model;
using Telrario.Common.Logs;
using Telrario.Common.Utilities;
using Telrario.Common.Wrappers;
using Telrario.RemoteServices;
using NLog;
using System;
using System.Diagnostics.Contracts;
using System.IO;
using System.Security;

namespace Telrario.AgentServices
{
    public class PlatformDetector : IPlatformDetector
    {
        private static readonly ILogger Logger =
            NLogManager.CreateLogger("PlatformDetector");

        private readonly IRegistryWrap _registryWrap;
        private readonly INetFrameworkVersionProvider _netFrameworkVersionProvider;
        private readonly IIISExpressDetector _iisExpressDetector;
        private readonly IIISDetector _iisDetector;

        /// <summary>
        /// Compared with Version's &gt;= operator, so 6.1 is rejected and 6.2 or 10.0 pass.
        /// </summary>
        private static readonly Version MinimumOsVersion = new Version(6, 2);

        public PlatformDetector(IRegistryWrap registryWrap, INetFrameworkVersionProvider netFrameworkVersionProvider, IIISExpressDetector iisExpressDetector, IIISDetector iisDetector)
        {
            _registryWrap = registryWrap;
            _netFrameworkVersionProvider = netFrameworkVersionProvider;
            _iisExpressDetector = iisExpressDetector;
            _iisDetector = iisDetector;
        }

        public Platform Detect(OperatingSystem os)
        {
            // Either check failing throws before any detector is called.
            if (!IsPlatformSupported(os.Platform) || !IsOperatingSystemVersionSupported(os.Version))
            {
                throw new PlatformNotSupportedException(os + " is not supported by .NET Agent");
            }

            var majorVersion = 0;
            var iisInstalled = false;

            try
            {
                majorVersion = _iisDetector.GetMajorVersion();
                iisInstalled = _iisDetector.IsIISPresent();
            }
            catch (UserServicesException ex)
            {
                Logger.Warn(ex, "An error occurred while detecting IIS. Assuming IIS is not installed.");
            }

            // Zero means no version was found, whether from a failed detection or absence, and is
            // allowed; for example 6 throws, while 0 or 10 continue.
            if (majorVersion > 0 && majorVersion < 7)
            {
                throw new PlatformNotSupportedException($"IIS version {majorVersion} is not supported by .NET Agent");
            }

            var iisExpressInstalled = false;
            try
            {
                iisExpressInstalled = _iisExpressDetector.IsIISExpressInstalled();
            }
            catch (UserServicesException ex)
            {
                Logger.Warn(ex, "An error occurred while detecting IIS Express. Assuming IIS Express is not installed.");
            }

            // GetOsType and GetFrameworkVersion run outside the try blocks, so a
            // UserServicesException from the registry read reaches the caller of Detect.
            return new Platform(iisInstalled, majorVersion, iisExpressInstalled, GetOsType(), os.Version, GetFrameworkVersion());
        }

        private static bool IsOperatingSystemVersionSupported(Version osVersion) => 
            // https://msdn.microsoft.com/en-us/library/windows/desktop/ms724832%28v=vs.85%29.aspx
            osVersion >= MinimumOsVersion;

        private static bool IsPlatformSupported(PlatformID platform) => platform == PlatformID.Win32NT;

        /// <summary>
        /// Returns the ProductType registry value as text, or "Unknown" when the value is absent.
        /// </summary>
        private string GetOsType()
        {
            try
            {
                var result = _registryWrap.GetValue(
                    @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\ProductOptions",
                    "ProductType", null);
                return result != null ? result.ToString() : "Unknown";
            }
            catch (IOException ex)
            {
                // Registry IO and permission errors are rewrapped so callers see one exception
                // type.
                throw new UserServicesException("Cannot open IIS registry key. Key is marked for deletion.", ex);
            }
            catch (SecurityException ex)
            {
                throw new UserServicesException("Cannot open IIS registry key. The user does not have the permissions required to read the registry key.", ex);
            }
        }

        /// <summary>
        /// Any failure is logged at debug level and yields null, which Platform then receives as
        /// the framework version.
        /// </summary>
        private Version GetFrameworkVersion()
        {
            Version version = null;

            try
            {
                version = _netFrameworkVersionProvider.GetInstalledVersion();
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "Failed to read highest installed .NET Framework version from registry.");
            }

            return version;
        }
    }
}
