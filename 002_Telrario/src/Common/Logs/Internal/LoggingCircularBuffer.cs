/*
 * Keeps recent NLog events in a ring holding up to 10000 entries, so a reader can poll them in
 * batches. Write stamps each event with a running index and pushes it, and GetMessages copies out
 * the events newer than the reader's last seen index. Both take the same SpinLock, so indices
 * match push order and a read never sees a half-done write.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using CircularBuffer;
using NLog;

namespace Telrario.Common.Logs.Internal
{
    public class LoggingCircularBuffer
    {
        private long _lastIndex;
        /// <summary>
        /// Not readonly, because SpinLock is a mutable struct and a readonly field would make Enter
        /// and Exit act on copies.
        /// </summary>
        private SpinLock _lock;

        private readonly CircularBuffer<LogEventMessage> _messages = new CircularBuffer<LogEventMessage>(10000);
        private readonly Guid _instanceId = Guid.NewGuid();

        public void Write(LogEventInfo logEvent)
        {
            var lockTaken = false;
            try
            {
                _lock.Enter(ref lockTaken);
                // Indices start at 0 and rise by one per event, even after older entries leave the
                // ring.
                var newIndex = _lastIndex;
                _lastIndex++;
                var newMessage = new LogEventMessage(logEvent, newIndex);

                _messages.PushBack(newMessage);
            }
            finally
            {
                if (lockTaken)
                {
                    _lock.Exit();
                }
            }
        }

        public ExportedLogEventMessages GetMessages(Guid instanceId, long afterIndex = -1)
        {
            var lockTaken = false;
            try
            {
                _lock.Enter(ref lockTaken);
                var messages = new List<ExportedLogEventMessage>();

                foreach (var (logEvent, index) in _messages)
                {
                    // An unknown instance id returns every held event. A matching id returns only
                    // newer events: afterIndex 5 with events 0–7 held yields 6 and 7.
                    if (instanceId != _instanceId ||
                        index > afterIndex)
                    {
                        messages.Add(new ExportedLogEventMessage(logEvent.LoggerName,
                                                                 logEvent.Level.ToString(),
                                                                 logEvent.FormattedMessage,
                                                                 logEvent.Exception?.ToString()));
                    }
                }

                // The returned index is that of the last event written (-1 before any), so the
                // reader passes it back unchanged as afterIndex to get only newer events.
                return new ExportedLogEventMessages(messages, _lastIndex - 1, _instanceId);
            }
            finally
            {
                if (lockTaken)
                {
                    _lock.Exit();
                }
            }
        }

        private record LogEventMessage(LogEventInfo LogEventInfo, long Index);
    }
}
