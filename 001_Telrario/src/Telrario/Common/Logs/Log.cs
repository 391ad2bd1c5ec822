using Telrario.Common.Logs.Internal;

namespace Telrario.Common.Logs
{
    /// <summary>
    /// Represents the equivalent of a nlog context.
    /// In Nlog you can use <see cref="MappedDiagnosticsContext"/>, in Serilog you
    /// can use <code>LogContext.PushProperty</code>.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Adds a value to a collection of <see cref="MaskedValue"/> and returns the value given for
        /// convenience.
        /// </summary>
        /// <param name="value">the value being masked</param>
        /// <param name="name">optional name of the value</param>
        public static object Mask(object value, string name = null)
        {
            // Masking is recorded in the current MaskedValuesContext. The value itself is passed
            // back so the call can be used inline inside a log argument list.
            return MaskedValuesContext.Current.Mask(value, name);
        }
    }
}
