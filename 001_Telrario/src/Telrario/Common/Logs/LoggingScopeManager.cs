/*
 * Holds scopes by correlation id so they can be disposed later by id alone.
 */
using System;
using System.Collections.Concurrent;


namespace Telrario.Common.Logs
{
    /// <summary>
    /// Default implementation of <see cref="ILoggingScopeManager"/>.
    /// </summary>
    public class LoggingScopeManager : ILoggingScopeManager
    {
        private ConcurrentDictionary<CorrelationId, IDisposable> _loggingScopeMap = new ConcurrentDictionary<CorrelationId, IDisposable>();

        /// <inheritdoc />
        public void Add(CorrelationId correlationId, IDisposable scope)
        {
            // TryAdd keeps the first scope per id; later ones are dropped, not disposed.
            _loggingScopeMap.TryAdd(correlationId, scope);
        }

        /// <inheritdoc />
        public void DisposeOf(CorrelationId correlationId)
        {
            // Removing first means each stored scope is disposed at most once.
            if (_loggingScopeMap.TryRemove(correlationId, out var toDispose))
            {
                toDispose?.Dispose();
            }
        }
    }
}
