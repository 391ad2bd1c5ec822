namespace Telrario.Common.Utilities
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using System.Threading.Tasks;

    public static class ProcessExtensions
    {
        /// <summary>
        /// Asynchronous wait for the process to exit. Cancellation is not guaranteed.
        /// </summary>
        /// <param name="process">Process to wait on.</param>
        /// <param name="cancellationToken">Optional cancellation token.</param>
        /// <returns>True once the process has exited; the task is cancelled if the wait is cancelled.</returns>
        public static Task<bool> WaitForExitAsync(this Process process, CancellationToken cancellationToken = default)
        {
            // Asynchronous continuations keep awaiting code from running inline on the thread that
            // raises Exited.
            var completionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            // Exited is raised only when EnableRaisingEvents is true.
            process.EnableRaisingEvents = true;

            process.Exited += ProcessExited;

            void ProcessExited(object sender, EventArgs args)
            {
                completionSource.TrySetResult(true);
            }

            // Unsubscribes the handler once the wait ends, cancelled too, so waiting on the same
            // process repeatedly does not accumulate handlers.
            completionSource.Task.ContinueWith(
                _ => process.Exited -= ProcessExited
            );

            if (cancellationToken != default)
            {
                // The registration is released once the wait ends, so it does not stay on a
                // long-lived token.
                var registration = cancellationToken.Register(() => completionSource.TrySetCanceled());
                completionSource.Task.ContinueWith(_ => registration.Dispose());
            }

            // Checked after subscribing, so an exit occurring before the subscription still
            // completes the task.
            if (process.HasExited)
            {
                completionSource.TrySetResult(true);
            }

            return completionSource.Task;
        }


        /// <summary>
        /// Asynchronous wait for the process to exit with cancellation and timeout.
        /// </summary>
        /// <remarks>Cancellation is not guaranteed.</remarks>
        /// <param name="process">Process to wait on.</param>
        /// <param name="timeout">Timeout period in milliseconds.</param>
        /// <param name="cancellationToken">Optional cancellation token.</param>
        /// <returns>True if the process has exited, false if the timeout elapsed first.
        /// The task is cancelled if the wait is cancelled.</returns>
        public static async Task<bool> WaitForExitAsync(this Process process, int timeout, CancellationToken cancellationToken = default)
        {
            var waitForExitTask = process.WaitForExitAsync(cancellationToken);
            // The delay is mapped to false so the caller can tell the timeout from an exit.
            var timeoutTask = Task.Delay(timeout, cancellationToken).ContinueWith(task => false, cancellationToken);

            var resolvedTask = await Task.WhenAny(waitForExitTask, timeoutTask);
            // Awaiting the winner rethrows a cancellation instead of returning a value.
            return await resolvedTask;
        }
    }
}
