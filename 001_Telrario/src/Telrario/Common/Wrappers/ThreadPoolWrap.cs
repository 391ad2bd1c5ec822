/*
 * Queues the callback via Task.Run, dropping the task and any exception it holds.
 */
using System;
using System.Threading.Tasks;

namespace Telrario.Common.Wrappers
{
    public class ThreadPoolWrap : IThreadPoolWrap
    {
        public void QueueUserWorkItem(Action callBack)
        {
            Task.Run(callBack);
        }
    }
}
