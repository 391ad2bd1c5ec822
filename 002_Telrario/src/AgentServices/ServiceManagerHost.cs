/*
 * Hands the service manager to its caller after switching logging to service mode. Switching also
 * registers an extra NLog rule convention that writes every logger, at every level, to a colored
 * console through an async wrapper.
 */
using System;
using Telrario.Common.Logs;
using Telrario.Common.Logs.Internal;
using Telrario.Common.Logs.Internal.Rules;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using NLog.Targets.Wrappers;

namespace Telrario.AgentServices
{
    public class ServiceManagerHost
    {
        private readonly ServiceManager _serviceManager;
        private readonly ILoggingConfigurationBridge _bridge;

        public ServiceManagerHost(ServiceManager serviceManager, ILoggingConfigurationBridge bridge)
        {
            _serviceManager = serviceManager;
            _bridge = bridge;
        }

        /// <summary>
        /// Call this once before using the manager: the convention must be registered before
        /// TakeControlOfLogging so that the console rule is included when service logging is
        /// configured.
        /// </summary>
        public void Initialize()
        {
            //should be done before starting up service 
            NLogManager.AddAdditionalLoggingConvention(new AgentServiceRuleConvention());

            _bridge.TakeControlOfLogging(LoggingType.Service);
        }

        public ServiceManager GetInstance() => _serviceManager;

        private class AgentServiceRuleConvention : ILoggerRuleConvention
        {
            /// <summary>
            /// Each line holds the level, or its override, padded to six characters, then the
            /// process and thread ids, the logger and the message. Newlines in the message are
            /// escaped as literal \r\n, so each event stays on one line, with any exception text
            /// appended.
            /// </summary>
            public LoggingRule CreateRule(LoggingSettings settings)
            {
                const string template = "${event-properties:item=levelNameOverride:whenEmpty=${level:uppercase=true:padding=-6}}\t${processid}:${telrario-thread-id:padding=-4}\t${telrario-padded-logger}\t${replace-newlines:replacement=\\\\r\\\\n:${unmasked-message}${onexception:inner= Exception\\: ${exception:format=ToString}}}";
                const string footer = "ALWAYS\t${processid}:${telrario-thread-id:padding=-4}\t        \tLogger\tFile closed.";

                var target = new ColoredConsoleTarget()
                {
                    // Mono reports Environment.UserInteractive as false, which the detection reads as
                    // no console, so it is left to Windows.
                    DetectConsoleAvailable = Environment.OSVersion.Platform != PlatformID.Unix,
                    Layout = new SimpleLayout(template),
                    Footer = new SimpleLayout(footer)
                };

                // The wrapper writes on a background thread; TimeToSleepBetweenBatches of 1 makes
                // it pause only 1 millisecond between batches.
                var consoleTargetWrapper = new AsyncTargetWrapper
                {
                    WrappedTarget = target,
                    TimeToSleepBetweenBatches = 1
                };

                var rule = new LoggingRule("*", consoleTargetWrapper);
                rule.EnableLoggingForLevels(LogLevel.Trace, LogLevel.Fatal);
                return rule;
            }
        }
    }
}
