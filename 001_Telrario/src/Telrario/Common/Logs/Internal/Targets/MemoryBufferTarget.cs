using System.Collections.Generic;
using NLog;
using NLog.Targets;

namespace Telrario.Common.Logs.Internal.Targets
{
    /// <summary>
    /// Holds the events logged before logging is configured, so they can be replayed into the real
    /// targets afterwards. Keeps the newest events; older ones past the limit are discarded and counted.
    /// </summary>
    public class MemoryBufferTarget : Target
    {
        private const int MaxMessages = 10_000;
        private readonly Queue<LogEventInfo> _messages = new Queue<LogEventInfo>();
        private int _discarded;

        protected override void Write(LogEventInfo logEvent)
        {
            lock (_messages)
            {
                if (_messages.Count >= MaxMessages)
                {
                    _messages.Dequeue();
                    _discarded++;
                }

                _messages.Enqueue(logEvent);
            }
        }

        public List<LogEventInfo> TakeMessages(out int numberOfDiscardedMessages)
        {
            lock (_messages)
            {
                var messages = new List<LogEventInfo>(_messages);
                _messages.Clear();
                numberOfDiscardedMessages = _discarded;
                _discarded = 0;
                return messages;
            }
        }
    }
}
