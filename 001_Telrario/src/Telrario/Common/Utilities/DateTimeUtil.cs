using System;
using Telrario.Common.Logs;
using NLog;

namespace Telrario.Common.Utilities
{
    /// <summary>
    /// Utility methods to perform common <see cref="DateTime"/> tasks.
    /// </summary>
    public static class DateTimeUtil
    {
        private static readonly ILogger Logger = NLogManager.CreateLogger("DateTimeUtil");

        /// <summary>
        /// Milliseconds from 0001-01-01 to 1970-01-01 UTC, computed once: 621355968000000000 ticks
        /// / 10000 = 62135596800000.
        /// </summary>
        private static readonly long epochMilliseconds;

        static DateTimeUtil()
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            epochMilliseconds = epoch.Ticks / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Converts the provided date to epoch time, which is measured in milliseconds from January 1, 1970 UTC.
        /// </summary>
        public static long ConvertToEpochTime(DateTime date)
        {
            // ToUniversalTime treats an Unspecified kind as local time, so unmarked values are
            // shifted by the local offset.
            return ConvertUniversalTimeTicksToEpochTime(date.ToUniversalTime().Ticks);
        }


        /// <summary>
        /// Converts the provided universal time ticks to epoch time, which is measured in milliseconds from January 1, 1970 UTC.
        /// </summary>
        public static long ConvertUniversalTimeTicksToEpochTime(long ticks)
        {
            // Integer division drops sub-millisecond ticks; 1970-01-01 UTC plus 15000 ticks gives
            // 1.
            var epochTime = ticks / TimeSpan.TicksPerMillisecond - epochMilliseconds;
            try
            {
                return Convert.ToInt64(epochTime);
            }
            catch (OverflowException e)
            {
                var message = string.Format("Overflow Converting to Java Epoch Time [{0}]", epochTime);
                Logger.Error(e, message);
                return epochTime > 0 ? long.MaxValue : long.MinValue ;
            }
        }

        /// <summary>
        /// Converts from epoch time to date time.
        /// </summary>
        public static DateTime ConvertFromEpochTime(long epochTime)
        {
            // The result must fall inside the DateTime range or the constructor throws. Example: 0
            // gives 1970-01-01 00:00 UTC.
            var universalTime = (epochMilliseconds + epochTime) * TimeSpan.TicksPerMillisecond;
            return new DateTime(universalTime, DateTimeKind.Utc);
        }
    }
}
