/*
 * Builds correlation IDs by packing three fields into one long: a bit-reversed 15-bit per-instance
 * counter at bits 26 to 40, the low 16 bits of the process ID at bits 10 to 25, and the low 10
 * bits of the AppDomain ID at bits 0 to 9.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Telrario.Common.Logs
{
    /// <summary>
    /// The correlation ID generator component takes responsibility for generating new correlation ids.
    /// </summary>
    public class CorrelationIdGenerator
    {
        private static readonly int ProcessId;
        private static readonly int DomainId;

        private int _lastId;

        static CorrelationIdGenerator()
        {
            try
            {
                ProcessId = Process.GetCurrentProcess().Id;
            }
            catch (Exception)
            {
                // If the process ID cannot be read, the process field of every ID is zero.
                ProcessId = 0;
            }

            DomainId = AppDomain.CurrentDomain.Id;
        }

        /// <summary>
        /// Gets the next <see cref="CorrelationId"/>.
        /// </summary>
        public CorrelationId Next()
        {
            // Counter 1 reverses to 0x8000 and shifts to 0x4000, and counter 2 gives 0x2000. The
            // mask wraps the counter after 32768 calls.
            var incrementBits = (long)Reverse((ushort)(Interlocked.Add(ref _lastId, 1) & 0x7FFF)) >> 1;

            long processBits = ProcessId & 0xFFFF;
            long domainBits = DomainId & 0x3FF;

            return new CorrelationId(incrementBits << 26 | processBits << 10 | domainBits);
        }

        private static ushort Reverse(ushort input)
        {
            long v = input;
            v = ((v & 0xFF00) >> 8) | ((v & 0x00FF) << 8);
            v = ((v & 0xF0F0) >> 4) | ((v & 0x0F0F) << 4);
            v = ((v & 0xCCCC) >> 2) | ((v & 0x3333) << 2);
            v = ((v & 0xAAAA) >> 1) | ((v & 0x5555) << 1);
            return (ushort)v;
        }
    }
}
