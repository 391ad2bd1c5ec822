/*
 * NLog layout renderers that build parts of each log line. Three of them render a per-event value
 * (thread id, correlation id, culture) and prefer a copy stored in the event's properties by the
 * capture wrappers. This lets events that are buffered and replayed later show the values from the
 * moment they were logged. One renderer trims and pads the logger name, and one puts real values
 * back in place of masked ones in the message.
 */
using System.Globalization;
using System.Text;
using System.Threading;
using NLog;
using NLog.LayoutRenderers;

namespace Telrario.Common.Logs.Internal.Renderers
{
    /// <summary>
    /// Renders an event property captured when the event was buffered, or else the live value.
    /// </summary>
    public abstract class CapturedValueLayoutRenderer : LayoutRenderer
    {
        protected abstract string PropertyName { get; }

        protected abstract string GetLiveValue(LogEventInfo logEvent);

        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            // A property that exists but holds null appends nothing; it does not fall back to the
            // live value.
            builder.Append(logEvent.HasProperties && logEvent.Properties.TryGetValue(PropertyName, out object captured)
                ? captured?.ToString()
                : GetLiveValue(logEvent));
        }
    }

    public class ThreadIdLayoutRenderer : CapturedValueLayoutRenderer
    {
        /// <summary>
        /// The capture wrapper writes under this same key, so the two sides must keep the name in
        /// step.
        /// </summary>
        public const string Property = "telrario-thread-id";

        protected override string PropertyName => Property;

        protected override string GetLiveValue(LogEventInfo logEvent) => Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture);
    }

    public class CorrelationIdLayoutRenderer : CapturedValueLayoutRenderer
    {
        public const string Property = "telrario-correlation-id";

        protected override string PropertyName => Property;

        protected override string GetLiveValue(LogEventInfo logEvent) => CorrelationIdContext.Current.ToString();
    }

    public class CurrentCultureLayoutRender : CapturedValueLayoutRenderer
    {
        public const string Property = "telrario-current-culture";

        protected override string PropertyName => Property;

        protected override string GetLiveValue(LogEventInfo logEvent) => CultureInfo.CurrentCulture.Name;
    }

    /// <summary>
    /// The logger's short name (after the last dot), padded to a fixed width so columns line up.
    /// </summary>
    public class PaddedLoggerNameLayoutRenderer : LayoutRenderer
    {
        private const int Width = 30;

        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            string name = logEvent.LoggerName ?? string.Empty;
            // LastIndexOf returns -1 when there is no dot, so adding 1 keeps the whole name.
            // "A.B.Service" becomes "Service" padded to 30 characters, and longer names are not
            // cut.
            builder.Append(name.Substring(name.LastIndexOf('.') + 1).PadRight(Width));
        }
    }

    /// <summary>
    /// The formatted message with each value masked by Log.Mask in this flow shown as its real value.
    /// </summary>
    public class UnMaskingMessageRenderer : LayoutRenderer
    {
        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            var message = new StringBuilder(logEvent.FormattedMessage);
            var context = MaskedValuesContext.Current;
            if (context.HasMaskedValues)
            {
                foreach (var maskedValue in context.GetMaskedValues())
                {
                    // Every occurrence of each masked token is replaced by its real value, in the
                    // order the context returns them.
                    message.Replace(maskedValue.Key, maskedValue.Value);
                }
            }

            builder.Append(message);
        }
    }
}
