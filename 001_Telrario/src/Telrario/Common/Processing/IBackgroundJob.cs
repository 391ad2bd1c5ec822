using System;
using System.Threading;
using System.Threading.Tasks;

namespace Telrario.Common.Processing
{
    /// <summary>
    /// A job run every <see cref="Interval"/> by a <see cref="BackgroundJobProcessingServer"/>.
    /// </summary>
    public interface IBackgroundJob
    {
        TimeSpan Interval { get; }

        string Name { get; }

        Task Process(CancellationToken cancellationToken, BackgroundJobContext jobContext);
    }
}
