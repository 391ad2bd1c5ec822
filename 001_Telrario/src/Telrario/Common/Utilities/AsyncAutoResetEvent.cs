using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Telrario.Common.Utilities
{
    /// <summary>
    /// Each Set releases at most one waiter, in arrival order; with no waiter it is remembered once
    /// for the next WaitAsync.
    /// </summary>
    public class AsyncAutoResetEvent : IAsyncAutoResetEvent
    {
        /// <summary>
        /// A completed task.
        /// </summary>
        private static readonly Task Completed = Task.FromResult(true);

        /// <summary>
        /// The queue of TCSs that other tasks are awaiting.
        /// </summary>
        private readonly Queue<TaskCompletionSource<bool>> _waits = new Queue<TaskCompletionSource<bool>>();

        /// <summary>
        /// Whether this event is currently set. Callers must hold the lock on <c>_waits</c> to change its value.
        /// </summary>
        private bool _signaled;

        /// <summary>
        /// Asynchronously waits for this event to be set or for the wait to be canceled.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token used to cancel this wait.</param>
        public Task WaitAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // An already canceled token throws here before anything is queued, so no signal is
            // consumed.
            cancellationToken.ThrowIfCancellationRequested();
            lock (_waits)
            {
                Task retVal;
                if (_signaled)
                {
                    // Consuming the stored signal resets it, which gives auto-reset behaviour.
                    _signaled = false;
                    retVal = Completed;
                }
                else
                {
                    // Continuations run asynchronously so awaiting code never runs inline on the
                    // thread calling Set.
                    var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                    _waits.Enqueue(tcs);
                    // Cancellation completes the task as canceled but leaves it in the queue; Set
                    // skips such entries.
                    cancellationToken.Register(state => ((TaskCompletionSource<bool>)state).TrySetCanceled(), tcs);
                    retVal = tcs.Task;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Sets the event, atomically completing a task returned by <see cref="WaitAsync(CancellationToken)"/>.
        /// If the event is already set, this method does nothing.
        /// </summary>
        public void Set()
        {
            TaskCompletionSource<bool> toRelease = null;

            lock (_waits)
            {
                if (_waits.Count > 0)
                {
                    // Drops canceled waiters until a live one is found or the queue empties.
                    do
                    {
                        toRelease = _waits.Dequeue();
                    } while (toRelease.Task.IsCanceled && _waits.Count > 0);

                    // With only canceled waiters the signal is stored for the next WaitAsync.
                    if (toRelease.Task.IsCanceled)
                    {
                        toRelease = null;
                        _signaled = true;
                    }
                }
                else if (!_signaled)
                {
                    _signaled = true;
                }
            }

            // Completed outside the lock so nothing triggered by it runs while _waits is held. A
            // waiter canceled in the meantime does not take the signal, which is set again.
            if (toRelease != null && !toRelease.TrySetResult(true))
            {
                Set();
            }
        }
    }
}
