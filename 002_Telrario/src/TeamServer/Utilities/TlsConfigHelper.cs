/*
 * Reads the 'api.tls_versions' setting and turns it into a TlsConfig that holds the TLS protocol
 * versions to use. Get sets IsSetAndValid and Protocol only when the setting matches one of the
 * accepted combinations. The value is first lower-cased and stripped of spaces and parentheses. An
 * empty setting is logged at debug level. Ssl3 and unknown values are logged as warnings, and in
 * those cases the properties are not set.
 */
using Telrario.Common.Configurations;
using Telrario.Common.Logs;
using NLog;
using System;
using System.Net;

namespace Telrario.TeamServer.Utilities
{
    /// <inheritdoc />
    public class TlsConfigHelper : ITlsConfigHelper
    {
        private readonly IConfiguration _config;
        public TlsConfigHelper(IConfiguration config)
        {
            _config = config;
        }

        public TlsConfig Get()
        {
            var config = new TlsConfig();

            var tlsVersion = _config.GetStringValue("api.tls_versions");
            if (string.IsNullOrEmpty(tlsVersion))
            {
                // Because the message is passed as a lambda, NLog builds the string only when
                // debug logging is enabled.
                Logger.Debug(
                    () => {
                        return "The option 'api.tls_versions' is not set. Using default behavior " +
                            "(Tls|Tls11|Tls12) unless overridden elsewhere in the AppDomain.";
                    });
            }
            else if (TryGetSecurityProtocolFromConfigValue(tlsVersion, out var protocol))
            {
                // Only a recognized value reaches this point; an empty or unrecognized setting
                // returns the config without setting these properties.
                config.IsSetAndValid = true;
                config.Protocol = protocol;
            }

            return config;
        }

        private static bool TryGetSecurityProtocolFromConfigValue(string tlsVersion, out SecurityProtocolType protocol)
        {
            // The out value starts as the default combination, so it has a value even on the paths
            // that return false.
            protocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // For example, ' TLS | (Tls11) ' becomes 'tls|tls11', which matches a case below. The
            // order of names is kept, so 'tls12|tls' matches no case.
            tlsVersion = tlsVersion.ToLower().Replace(" ", null).Replace("(", null).Replace(")", null);

            switch (tlsVersion)
            {
                // Ssl3 gets its own warning message, but like the default branch it returns false.
                case "ssl3":
                    Logger.Warn("TLS Version set to invalid value (Ssl3). Configuration will be ignored. Using default behavior (Tls|Tls11|Tls12) unless overridden elsewhere in the AppDomain.");
                    return false;
                case "tls":
                    {
                        protocol = SecurityProtocolType.Tls;
                        return true;
                    }
                case "tls11":
                    {
                        protocol = SecurityProtocolType.Tls11;
                        return true;
                    }
                case "tls12":
                    {
                        protocol = SecurityProtocolType.Tls12;
                        return true;
                    }
                case "tls|tls11":
                    {
                        protocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11;
                        return true;
                    }
                case "tls11|tls12":
                    {
                        protocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                        return true;
                    }
                case "tls|tls11|tls12":
                    {
                        protocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                        return true;
                    }
                default:
                    {
                        // The warning shows the normalized string, not the raw configuration
                        // value.
                        Logger.Warn($"TLS Version value '{tlsVersion}' in configuration is not valid. Using default behavior (Tls|Tls11|Tls12) unless overridden elsewhere in the AppDomain.");
                        return false;
                    }
            }
        }

        private static readonly ILogger Logger = NLogManager.CreateLogger("TlsConfigHelper");
    }
}
