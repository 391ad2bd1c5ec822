/*
 * A worker with an InstanceId that starts processing under a cancellation token, reports whether
 * it is active, and can be awaited until it completes.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Telrario.Common.Processing
{
    public interface IProcessingServerWorker
    {
        string InstanceId { get; }

        bool IsActive { get; }

        void StartProcessing(CancellationToken cancellationToken);

        Task WaitForCompletion();
    }
}
