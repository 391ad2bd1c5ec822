using System.Threading;
using System.Threading.Tasks;

namespace Telrario.Common.Processing
{
    /// <summary>
    /// Runs a background job at once and then every <see cref="IBackgroundJob.Interval"/> until
    /// cancelled or until the job suppresses further execution. Errors thrown by the job are left
    /// to the worker's error handling.
    /// </summary>
    public class BackgroundJobProcessingServer : IProcessingServer
    {
        private readonly IBackgroundJob _backgroundJob;
        private readonly BackgroundJobContext _jobContext = new BackgroundJobContext();

        public BackgroundJobProcessingServer(IBackgroundJob backgroundJob)
        {
            _backgroundJob = backgroundJob;
        }

        public string Name => _backgroundJob.Name;

        public async Task Process(CancellationToken cancellationToken, ProcessingServerContext processingServerContext)
        {
            while (!cancellationToken.IsCancellationRequested && !_jobContext.IsFurtherExecutionSuppressed)
            {
                await _backgroundJob.Process(cancellationToken, _jobContext);

                if (!_jobContext.IsFurtherExecutionSuppressed)
                {
                    await Task.Delay(_backgroundJob.Interval, cancellationToken);
                }
            }

            if (_jobContext.IsFurtherExecutionSuppressed)
            {
                processingServerContext.ShutdownProcessingServer();
            }
        }
    }
}
