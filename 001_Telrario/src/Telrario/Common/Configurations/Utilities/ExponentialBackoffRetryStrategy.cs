/*
 * Yields a lazy sequence of millisecond waits, one per retry attempt, computed only from the four
 * constructor values.
 */
using System;
using System.Collections.Generic;

namespace Telrario.Common.Configurations.Utilities
{
    /// <summary>
    /// The waits between attempts: the initial delay, then the backoff factor doubling each time,
    /// each wait capped at the maximum (5, 500, 1000, 10000 gives 500, 1000, 2000, 4000, 8000).
    /// </summary>
    public class ExponentialBackoffRetryStrategy
    {
        private readonly int _retryAttempts;
        private readonly int _initialDelayMilliseconds;
        private readonly int _backoffFactor;
        /// <summary>
        /// Despite its name, this is used only as the upper bound that each wait is clamped to.
        /// </summary>
        private readonly int _randomDelayMaximumMilliseconds;

        public ExponentialBackoffRetryStrategy(int retryAttempts, int initialDelayMilliseconds, int backoffFactor, int randomDelayMaximumMilliseconds)
        {
            _retryAttempts = retryAttempts;
            _initialDelayMilliseconds = initialDelayMilliseconds;
            _backoffFactor = backoffFactor;
            _randomDelayMaximumMilliseconds = randomDelayMaximumMilliseconds;
        }

        /// <summary>
        /// This is an iterator, so nothing is computed until it is enumerated, and each new
        /// enumeration starts again at attempt 0. A retry count of 0 or less yields nothing.
        /// </summary>
        public IEnumerable<int> NextRetry()
        {
            for (var attempt = 0; attempt < _retryAttempts; attempt++)
            {
                // From the second attempt on, the initial delay plays no part: attempt 3 with a
                // factor of 1000 gives 1000 * 2^2 = 4000.
                var delay = attempt == 0 ? _initialDelayMilliseconds : _backoffFactor * Math.Pow(2, attempt - 1);
                // The minimum is taken as a double and then truncated to int.
                yield return (int)Math.Min(delay, _randomDelayMaximumMilliseconds);
            }
        }
    }
}
