/*
 * Instance wrapper over Task.Delay by milliseconds or TimeSpan; a canceled token makes the awaited
 * delay throw TaskCanceledException.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Telrario.Common.Wrappers
{
    public class TaskWrap : ITaskWrap
    {
        public async Task Delay(int ms, CancellationToken cancellationToken = default)
        {
            await Task.Delay(ms, cancellationToken);
        }

        public async Task Delay(System.TimeSpan timeSpan, CancellationToken cancellationToken = default)
        {
            await Task.Delay(timeSpan, cancellationToken);
        }
    }
}
