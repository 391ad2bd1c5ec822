using System.Threading;

namespace Telrario.Common.Logs
{
    /// <summary>
    /// The correlation ID context provides a way of accessing correlation IDs from anywhere.
    /// </summary>
    public class CorrelationIdContext
    {
        /// <summary>
        /// AsyncLocal makes the value flow into awaited and child async work, while changes made
        /// inside that work stay invisible to the caller's context.
        /// </summary>
        private static readonly AsyncLocal<CorrelationId> CurrentCorrelationId = new AsyncLocal<CorrelationId>();

        /// <summary>
        /// Gets or sets the correlation ID for the current context.
        /// </summary>
        public static CorrelationId Current
        {
            get => CurrentCorrelationId.Value;
            set => CurrentCorrelationId.Value = value;
        }
    }
}
