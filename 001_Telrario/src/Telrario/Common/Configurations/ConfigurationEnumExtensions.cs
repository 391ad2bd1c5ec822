using Telrario.Common.Configurations.Enums;
using Telrario.Common.Logs;
using Telrario.Common.TeamServerMessages.AppCreate;
using Telrario.Common.TeamServerMessages.Protect.Syslog;
using Telrario.Common.TeamServerMessages.ServerStartup;

namespace Telrario.Common.Configurations
{
    /// <summary>
    /// Extension methods on <see cref="IConfiguration"/> to get enums without having to specify the type.
    /// </summary>
    public static class ConfigurationEnumExtensions
    {
        /// <summary>
        /// Get the log level as defined by TeamServer.
        /// </summary>
        /// <param name="config">Agent configuration.</param>
        /// <param name="name">The key to find in constants.</param>
        /// <returns>The requested value.</returns>
        public static TeamServerLogLevel GetLogLevelValue(this IConfiguration config, string name)
        {
            // Resolves through the configuration cache as a TeamServerLogLevel, so a cached result
            // of another type for the same key is replaced.
            return config.GetValue<TeamServerLogLevel>(name);
        }

        /// <summary>
        /// Get the log level as defined by the Agent.
        /// </summary>
        /// <param name="config">Agent configuration.</param>
        /// <param name="name">The key to find in constants.</param>
        /// <returns>The requested value.</returns>
        public static TelrarioLogLevel GetTelrarioLogLevelValue(this IConfiguration config, string name)
        {
            // Resolves the key as the agent's own TelrarioLogLevel; when nothing converts, the
            // enum's default value is returned.
            return config.GetValue<TelrarioLogLevel>(name);
        }

        /// <summary>
        /// Get the server environment.
        /// </summary>
        /// <param name="config">Agent configuration.</param>
        /// <param name="name">The key to find in constants.</param>
        /// <returns>The requested value.</returns>
        public static ServerEnvironment GetServerEnvironmentValue(this IConfiguration config, string name)
        {
            // Typed shortcut for ServerEnvironment; an unresolved key yields the enum default
            // rather than an error.
            return config.GetValue<ServerEnvironment>(name);
        }

        /// <summary>
        /// Get the stack trace configuration.
        /// </summary>
        /// <param name="config">Agent configuration.</param>
        /// <param name="name">The key to find in constants.</param>
        /// <returns>The requested value.</returns>
        public static StackTraceConfiguration GetStackTraceConfigurationValue(this IConfiguration config, string name)
        {
            // Typed shortcut for StackTraceConfiguration; the cached entry for the key holds only
            // this type afterward.
            return config.GetValue<StackTraceConfiguration>(name);
        }

        /// <summary>
        /// Gets the syslog connection type.
        /// </summary>
        /// <param name="config">Agent configuration.</param>
        /// <param name="name">The key to find in constants.</param>
        /// <returns>The requested value.</returns>
        public static SyslogConnectionType GetSyslogConnectionTypeValue(this IConfiguration config, string name)
        {
            // Typed shortcut for SyslogConnectionType; conversion rules come from the
            // configuration's value converters.
            return config.GetValue<SyslogConnectionType>(name);
        }

        /// <summary>
        /// Gets the syslog severity.
        /// </summary>
        /// <param name="config">Agent configuration.</param>
        /// <param name="name">The key to find in constants.</param>
        /// <returns>The requested value.</returns>
        public static SyslogSeverity GetSyslogSeverityValue(this IConfiguration config, string name)
        {
            // Typed shortcut for SyslogSeverity; an unconvertible value falls through to
            // lower-priority providers.
            return config.GetValue<SyslogSeverity>(name);
        }

        /// <summary>
        /// Gets the protection mode value.
        /// </summary>
        /// <param name="config">Agent configuration.</param>
        /// <param name="name">The key to find in constants.</param>
        /// <returns>The requested value.</returns>
        public static ProtectionMode GetProtectionModeValue(this IConfiguration config, string name)
        {
            // Typed shortcut for ProtectionMode; a missing key returns the enum default value.
            return config.GetValue<ProtectionMode>(name);
        }
    }
}
