/*
 * Holds a request count, written through Interlocked exchanges, and the local time it was last
 * set.
 */
using System;
using System.Threading;

namespace Telrario.AgentServices.Model.ApplicationUpdate
{
    public class AppUpdate
    {
        /// <summary>
        /// TimeOfLastChange starts at DateTime.MinValue, so this becomes true after the first
        /// SetRequestCount call.
        /// </summary>
        public bool IsAppAnalyzed => TimeOfLastChange > DateTime.MinValue;
        
        private int _requestCount;
        public int RequestCount => _requestCount;

        public DateTime TimeOfLastChange { get; private set; }

        public void SetRequestCount(int totalRequests)
        {
            if (totalRequests >= int.MaxValue)
            {
                System.Threading.Interlocked.Exchange(ref _requestCount, int.MaxValue);
            }
            else
            {
                System.Threading.Interlocked.Exchange(ref _requestCount, totalRequests);
            }

            TimeOfLastChange = DateTime.Now;
        }

        /// <summary>
        /// Resets this AppUpdate's request count.
        /// </summary>
        public void ResetStatistics()
        {
            // Only the count is zeroed; TimeOfLastChange keeps its value, so IsAppAnalyzed stays
            // true.
            System.Threading.Interlocked.Exchange(ref _requestCount, 0);
        }
    }
}
