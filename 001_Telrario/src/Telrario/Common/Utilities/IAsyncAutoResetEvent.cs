/*
 * Declares an awaitable WaitAsync that a token can cancel, and Set to signal it.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Telrario.Common.Utilities
{
    public interface IAsyncAutoResetEvent
    {
        Task WaitAsync(CancellationToken cancellationToken = default(CancellationToken));

        void Set();
    }
}
