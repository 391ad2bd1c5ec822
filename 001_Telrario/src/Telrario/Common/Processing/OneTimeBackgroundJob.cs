using System;
using System.Threading;
using System.Threading.Tasks;

namespace Telrario.Common.Processing
{
    /// <summary>
    /// A background job that runs once per start: after the first run, successful or not, it
    /// suppresses further execution.
    /// </summary>
    public abstract class OneTimeBackgroundJob : IBackgroundJob
    {
        public TimeSpan Interval => TimeSpan.Zero;

        public abstract string Name { get; }

        public async Task Process(CancellationToken cancellationToken, BackgroundJobContext jobContext)
        {
            try
            {
                await ProcessOnce(cancellationToken, jobContext);
            }
            finally
            {
                jobContext.SuppressFurtherExecution();
            }
        }

        protected abstract Task ProcessOnce(CancellationToken cancellationToken, BackgroundJobContext jobContext);
    }
}
