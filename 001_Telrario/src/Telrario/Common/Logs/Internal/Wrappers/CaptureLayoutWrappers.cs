/*
 * Four NLog wrapper targets each store one value of the calling thread (thread id, correlation id,
 * culture name or telemetry-ignore flag) and then pass the event on. Each value goes under the
 * same property name that its renderer or ExceptionTelemetryTarget reads. Because each value is
 * taken from the thread that calls Write, a wrapper has to run on the logging thread, before any
 * hand-off to another thread.
 */
using System.Globalization;
using System.Threading;
using NLog.Common;
using NLog.Targets;
using NLog.Targets.Wrappers;
using Telrario.Common.Logs.Internal.Renderers;
using Telrario.Common.Logs.Internal.Targets;

namespace Telrario.Common.Logs.Internal.Wrappers
{
    /// <summary>
    /// Stores a value of the writing thread in the event before handing it on, so that a target that
    /// writes it later (the memory buffer) still renders the value of the moment it was logged.
    /// </summary>
    public abstract class CaptureLayoutWrapper : WrapperTargetBase
    {
        protected CaptureLayoutWrapper(Target wrappedTarget)
        {
            WrappedTarget = wrappedTarget;
        }

        protected abstract string PropertyName { get; }

        protected abstract object Capture();

        protected override void Write(AsyncLogEventInfo logEvent)
        {
            // A value that is already stored wins. An event that passes through a wrapper again,
            // or is replayed from a buffer, keeps its first capture rather than taking the
            // replaying thread's value.
            if (!logEvent.LogEvent.Properties.ContainsKey(PropertyName))
            {
                logEvent.LogEvent.Properties[PropertyName] = Capture();
            }

            // The original async event, continuation included, is handed on with only the property
            // added.
            WrappedTarget.WriteAsyncLogEvent(logEvent);
        }
    }

    public class CaptureThreadIdLayoutWrapper : CaptureLayoutWrapper
    {
        public CaptureThreadIdLayoutWrapper(Target wrappedTarget) : base(wrappedTarget)
        {
        }

        protected override string PropertyName => ThreadIdLayoutRenderer.Property;

        /// <summary>
        /// Uses the invariant culture, the same formatting as the live value in
        /// ThreadIdLayoutRenderer.
        /// </summary>
        protected override object Capture() => Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture);
    }

    public class CaptureCorrelationIdLayoutWrapper : CaptureLayoutWrapper
    {
        public CaptureCorrelationIdLayoutWrapper(Target wrappedTarget) : base(wrappedTarget)
        {
        }

        protected override string PropertyName => CorrelationIdLayoutRenderer.Property;

        protected override object Capture() => CorrelationIdContext.Current.ToString();
    }

    public class CaptureCurrentCultureLayoutWrapper : CaptureLayoutWrapper
    {
        public CaptureCurrentCultureLayoutWrapper(Target wrappedTarget) : base(wrappedTarget)
        {
        }

        protected override string PropertyName => CurrentCultureLayoutRender.Property;

        protected override object Capture() => CultureInfo.CurrentCulture.Name;
    }

    public class CaptureTelemetryContextLayoutWrapper : CaptureLayoutWrapper
    {
        public CaptureTelemetryContextLayoutWrapper(Target wrappedTarget) : base(wrappedTarget)
        {
        }

        protected override string PropertyName => ExceptionTelemetryTarget.IgnoredProperty;

        /// <summary>
        /// Stored as a bool; ExceptionTelemetryTarget treats only a boxed true as ignored.
        /// </summary>
        protected override object Capture() => TelemetryLoggingContext.Current.IsIgnoringExceptions;
    }
}
