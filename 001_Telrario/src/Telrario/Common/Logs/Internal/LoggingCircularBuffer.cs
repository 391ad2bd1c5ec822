using System;
using System.Collections.Generic;
using System.Threading;
using CircularBuffer;
using NLog;
using NLog.Config;
using NLog.Layouts;

namespace Telrario.Common.Logs.Internal;

/// <summary>
/// Keeps the last 10,000 log events with increasing indices so callers can fetch only entries they
/// have not yet seen.
/// </summary>
public class LoggingCircularBuffer
{
    private record LogEventMessage(LogEventInfo LogEventInfo, long Index);
    private readonly CircularBuffer<LogEventMessage> _messages = new(10_000);
    private readonly Guid _instanceId = Guid.NewGuid();
    /// <summary>
    /// Indices start at 0 and only grow; once the buffer wraps, the oldest indices are no longer
    /// present.
    /// </summary>
    private long _lastIndex = 0;
    /// <summary>
    /// SpinLock is a mutable struct, so this field must not be readonly or copied, otherwise Enter
    /// and Exit would act on different copies.
    /// </summary>
    private SpinLock _lock = new();
    public void Write(LogEventInfo logEvent)
    {
        bool lockTaken = false;
        try
        {
            _lock.Enter(ref lockTaken);
            LogEventMessage message = new(logEvent, _lastIndex++);
            _messages.PushBack(message);
        }
        finally
        {
            if (lockTaken)
                _lock.Exit();
        }
    }

    /// <summary>
    /// Callers pass back the returned last index and instance id. With the default of -1 on the
    /// same instance, every stored message is returned.
    /// </summary>
    public ExportedLogEventMessages GetMessages(Guid instanceId, long afterIndex = -1)
    {
        bool lockTaken = false;
        try
        {
            _lock.Enter(ref lockTaken);

            List<ExportedLogEventMessage> messages = new();

            foreach (var (logEventInfo, index) in _messages)
            {
                // if the buffer was from a previous instance, return all messages.
                if (instanceId != _instanceId
                    // otherwise return only messages after our index.
                    || index > afterIndex)
                {
                    messages.Add(new ExportedLogEventMessage(
                        logEventInfo.LoggerName,
                        logEventInfo.Level.ToString(),
                        logEventInfo.FormattedMessage,
                        logEventInfo.Exception?.ToString()
                    ));
                }
            }

            // Returns the index of the last message written (-1 before any), so passing it back as
            // afterIndex returns only the messages written since. For example, after 5 writes it
            // returns 4, and the next write gets index 5.
            return new ExportedLogEventMessages(
                messages,
                _lastIndex - 1,
                _instanceId
            );
        }
        finally
        {
            if (lockTaken)
                _lock.Exit();
        }
    }
}
