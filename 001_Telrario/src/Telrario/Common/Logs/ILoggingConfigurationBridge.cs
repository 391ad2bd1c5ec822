/*
 * Disposable contract whose one method takes a logging type and an optional source name.
 */
using System;

namespace Telrario.Common.Logs
{
    public interface ILoggingConfigurationBridge : IDisposable
    {
        void TakeControlOfLogging(LoggingType logType, string logSource = null);
    }
}
