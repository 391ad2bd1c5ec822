using NLog;
using NLog.Filters;

namespace Telrario.Common.Logs.Internal.Filters
{
    /// <summary>
    /// Drops an event that repeats the previous one of the same logger and level word for word, so a
    /// loop that logs the same line does not flood the log.
    /// </summary>
    public class RepeatedMessageFilter : Filter
    {
        private readonly object _lock = new object();
        private string _lastMessage;

        protected override FilterResult Check(LogEventInfo logEvent)
        {
            string message = logEvent.LoggerName + "|" + logEvent.Level + "|" + logEvent.FormattedMessage;
            lock (_lock)
            {
                if (message == _lastMessage)
                {
                    return FilterResult.Ignore;
                }

                _lastMessage = message;
                return FilterResult.Neutral;
            }
        }
    }
}
