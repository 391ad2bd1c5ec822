using System;
using NLog;
using NLog.Fluent;

namespace Telrario.Common.Logs
{
    /// <summary>
    ///
    /// This mess is here because NLog couldn't handle the ALWAYS level we wanted to introduce.
    /// See https://github.com/NLog/NLog/issues/3299
    ///
    /// https://github.com/NLog/NLog/wiki/Extend-NLog
    /// https://github.com/NLog/NLog/wiki/How-to-use-custom-LogLevel
    /// https://github.com/NLog/NLog/wiki/Custom-LogLevel
    /// </summary>
    public static class NLogExtensions
    {
        /// <summary>
        /// Publish an always statement
        /// This will ALWAYS get logged.
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="msg"></param>
        public static void Always(this NLog.ILogger logger, string msg)
        {
            // Null is rejected even when the message would not be written.
            if (msg == null)
            {
                throw new ArgumentNullException(nameof(msg));
            }

            // Written at Fatal so it passes any configured minimum level, but it is still dropped
            // if Fatal itself is disabled.
            if (logger.IsFatalEnabled)
            {
                // The levelNameOverride property carries the "ALWAYS" label for layouts to show in
                // place of "Fatal".
                logger.Fatal()
                    .Property("levelNameOverride", "ALWAYS")
                    .Message(msg)
                    .Write();
            }
        }
    }
}
