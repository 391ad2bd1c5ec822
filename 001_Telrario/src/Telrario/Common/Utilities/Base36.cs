/*
 * Converts a long to lowercase base-36 text, with a leading minus for negatives.
 */
using System.Text;

namespace Telrario.Common.Utilities
{
    /// <summary>
    /// Writes numbers with the digits 0-9 and a-z.
    /// </summary>
    public static class Base36
    {
        private const string Digits = "0123456789abcdefghijklmnopqrstuvwxyz";

        public static string Encode(long value)
        {
            // The magnitude is taken as -(value + 1) + 1 so long.MinValue cannot overflow; for -1
            // this gives 0 + 1 = 1, written "-1".
            ulong remaining = value < 0 ? (ulong)(-(value + 1)) + 1 : (ulong)value;
            var builder = new StringBuilder();
            do
            {
                builder.Insert(0, Digits[(int)(remaining % 36)]);
                remaining /= 36;
            }
            while (remaining > 0);

            return value < 0 ? "-" + builder : builder.ToString();
        }
    }
}
