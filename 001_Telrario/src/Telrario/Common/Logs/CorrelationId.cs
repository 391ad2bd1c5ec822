/*
 * Wraps a long correlation ID with value equality and a printable form; two IDs are equal exactly
 * when their Value fields match.
 */
using Telrario.Common.Utilities;

namespace Telrario.Common.Logs
{
    /// <summary>
    /// This struct that represents a correlation id.
    /// </summary>
    public readonly struct CorrelationId
    {
        /// <summary>
        /// The correlation ID as a <see cref="long"/>.
        /// </summary>
        public readonly long Value;

        public CorrelationId(long value)
        {
            Value = value;
        }

        public override string ToString()
        {
            // Zero, the default value, prints as an empty string. Any other value prints as its
            // Base36.Encode text, left-padded with '0' to eight characters; longer text is kept
            // whole.
            return Value == 0 ? string.Empty : Base36.Encode(Value).PadLeft(8, '0');
        }

        public bool Equals(CorrelationId other)
        {
            return Value == other.Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static bool operator ==(CorrelationId left, CorrelationId right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(CorrelationId left, CorrelationId right)
        {
            return !left.Equals(right);
        }
    }
}
