/*
 * Contract that pairs a disposable scope with a correlation id and disposes of it by that id.
 */
using System;

namespace Telrario.Common.Logs
{
    public interface ILoggingScopeManager
    {
        void Add(CorrelationId correlationId, IDisposable scope);

        void DisposeOf(CorrelationId correlationId);
    }
}
