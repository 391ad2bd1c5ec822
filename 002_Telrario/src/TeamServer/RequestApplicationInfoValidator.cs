using Telrario.Common.Logs;
using NLog;

namespace Telrario.TeamServer
{
    /// <summary>
    /// This class serves to validate a RequestApplicationInfo for a given APP.
    /// This class should be kept as clean as possible including content for this class and not mix this
    /// with other logic.
    /// Always log on the scope of the unit test add the function or the unit test for the function in the test project.
    /// </summary>
    public class RequestApplicationInfoValidator
    {
        private static readonly ILogger Logger = NLogManager.CreateLogger("RequestApplicationInfoValidator");

        /// <summary>
        /// This is the core function for the validation and this function is the main entry point.
        /// </summary>
        public bool ValidateAndLog(SensorsApplicationInfo appInfo)
        {
            // Fails only when both SessionId and SessionMetadata hold non-whitespace text; null,
            // empty or whitespace in either one passes. Example: SessionId "a" with
            // SessionMetadata "  " returns true.
            bool result = !(!string.IsNullOrWhiteSpace(appInfo.SessionId) &&
                (!string.IsNullOrWhiteSpace(appInfo.SessionMetadata)));

            if (!result)
            {
                // Logs the raw session values next to the physical path so the rejected
                // application can be found; the message tells the operator it will not be
                // analyzed.
                Logger.Error($"Invalid configuration detected for application {appInfo.PhysicalPath}, both session_id [{appInfo.SessionId}] and session_metadata [{appInfo.SessionMetadata}] contain non-empty values. This is not supported. Application will not be analyzed.");
            }

            return result;
        }
    }
}
