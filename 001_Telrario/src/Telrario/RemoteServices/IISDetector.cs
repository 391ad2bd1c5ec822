/*
 * Reads the local IIS installation details from the registry through an injected wrapper: the
 * major version, cached after the first completed lookup, decides whether IIS counts as present,
 * while the version string is read fresh on each call. Registry access errors and unparsable
 * values surface as UserServicesException.
 */
using Telrario.Common.Wrappers;
using System;

namespace Telrario.RemoteServices
{
    public class IISDetector : IIISDetector
    {
        /// <summary>
        /// Set once the major version lookup finishes, so later calls reuse _iisMajorVersion
        /// without touching the registry.
        /// </summary>
        private bool _initialized;
        private int _iisMajorVersion;
        private readonly IRegistryWrap _registryWrap;

        public IISDetector(IRegistryWrap registryWrap)
        {
            _registryWrap = registryWrap;
        }

        public bool IsIISPresent()
        {
            var version = GetMajorVersion();
            // Strictly greater than 6: a major version of 7 gives true, 6 gives false, and a
            // missing value leaves 0, giving false.
            return (version > 6);
        }

        public int GetMajorVersion()
        {
            if (!_initialized)
            {
                var value = GetIISRegistryValue("MajorVersion");
                if (value != null)
                {
                    _iisMajorVersion = ConvertToInt(value);
                }

                // Set even when the value is missing, so 0 is cached; if the read or conversion
                // throws, this line is not reached and the next call reads the registry again.
                _initialized = true;
            }
            return _iisMajorVersion;
        }

        public string GetIISVersion()
        {
            // Returns null, as the interface documents, when the value is missing.
            string iisVersion = null;
            var value = GetIISRegistryValue("VersionString");
            if (value != null)
            {
                iisVersion = value.ToString();
                // For example "Version 10.0" becomes "10.0".
                iisVersion = iisVersion.Replace("Version ", string.Empty);
            }
            return iisVersion;
        }

        /// <summary>
        /// Wrapper for registry reads, to handle acecss errors.
        /// </summary>
        private object GetIISRegistryValue(string valueName)
        {
            try
            {
                // Null is passed as the default for a missing entry; exceptions other than the two
                // caught below propagate unchanged.
                return _registryWrap.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\InetStp", valueName, null);
            }
            catch (System.IO.IOException)
            {
                throw new UserServicesException("Cannot open IIS registry key. Key is marked for deletion.");
            }
            catch (System.Security.SecurityException)
            {
                throw new UserServicesException("Cannot open IIS registry key. The user does not have the permissions required to read the registry key.");
            }
        }

        /// <summary>
        /// Abstract parsing of registry key value.
        /// </summary>
        private static int ConvertToInt(object value)
        {
            Exception ex = null;
            int result = 0;
            try
            {
                result = Convert.ToInt32(value);
            }
            catch (OverflowException e)
            {
                ex = e;
            }
            catch (FormatException e)
            {
                ex = e;
            }
            catch (InvalidCastException e)
            {
                ex = e;
            }

            if (ex != null)
            {
                throw new UserServicesException(String.Format(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\InetStp\MajorVersion contained non-Int32 value: '{0}' Exception: {1}.", value, ex));
            }
            return result;
        }
    }
}
