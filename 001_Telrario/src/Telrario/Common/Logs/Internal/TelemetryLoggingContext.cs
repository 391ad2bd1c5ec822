/*
 * For each async flow, a nesting counter decides whether ExceptionTelemetryTarget skips logged
 * exceptions. Each IgnoreExceptions call raises the counter, and disposing the returned scope
 * lowers it.
 */
using System;
using System.Threading;

namespace Telrario.Common.Logs.Internal
{
    /// <summary>
    /// Marks the current flow as one whose logged exceptions stay out of exception telemetry.
    /// </summary>
    public class TelemetryLoggingContext
    {
        private static readonly AsyncLocal<TelemetryLoggingContext> AsyncLocalContext = new AsyncLocal<TelemetryLoggingContext>();

        private int _ignoreDepth;

        /// <summary>
        /// The lazily created context is stored in the AsyncLocal. Flows started after this point
        /// share the same instance and counter, while a flow that had no context when it read this
        /// gets its own.
        /// </summary>
        public static TelemetryLoggingContext Current => AsyncLocalContext.Value ??= new TelemetryLoggingContext();

        public bool IsIgnoringExceptions => _ignoreDepth > 0;

        public IDisposable IgnoreExceptions()
        {
            Interlocked.Increment(ref _ignoreDepth);
            return new Scope(this);
        }

        private sealed class Scope : IDisposable
        {
            private TelemetryLoggingContext _context;

            public Scope(TelemetryLoggingContext context) => _context = context;

            public void Dispose()
            {
                if (_context != null)
                {
                    Interlocked.Decrement(ref _context._ignoreDepth);
                    // Clearing the reference makes any later Dispose a no-op, so one scope can
                    // never lower the depth twice.
                    _context = null;
                }
            }
        }
    }
}
