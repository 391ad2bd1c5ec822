/*
 * Delay in two forms, milliseconds or TimeSpan, each cancellable; the default token is
 * CancellationToken.None, which is never cancelled.
 */
namespace Telrario.Common.Wrappers
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;
    using System.Threading.Tasks;

    public interface ITaskWrap
    {
        Task Delay(int ms, CancellationToken cancellationToken = default(CancellationToken));

        Task Delay(TimeSpan timeSpan, CancellationToken cancellationToken = default(CancellationToken));
    }
}
