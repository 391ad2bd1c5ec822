/*
 * Turns WMI's event-based asynchronous query into an awaitable Task. ObjectReady events add each
 * result to a list. The Completed event then resolves the TaskCompletionSource from the final
 * status. A cancelable token triggers observer.Cancel while the query is running.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;
using System.Threading.Tasks;

namespace Telrario.AgentServices.Utilities
{
    public static class ManagementObjectSearcherExtensions
    {
        public static async Task<IReadOnlyList<ManagementBaseObject>> GetAsync(this ManagementObjectSearcher searcher, CancellationToken cancellationToken = default(CancellationToken))
        {
            List<ManagementBaseObject> results = new List<ManagementBaseObject>();

            var source = new TaskCompletionSource<IReadOnlyList<ManagementBaseObject>>();

            var observer = new ManagementOperationObserver();

            // Build the results collection as the objects arrive
            observer.ObjectReady += (sender, args) =>
            {
                // The lock on the observer that raised the event stops concurrent ObjectReady
                // callbacks from adding to the list at the same time.
                lock (sender)
                {
                    results.Add(args.NewObject);
                }
            };

            // Watch for the completion of the process
            observer.Completed += (sender, args) =>
            {
                // Validate if the given query was successfull
                switch (args.Status)
                {
                    case ManagementStatus.NoError:
                        // The task's result is the same list that the callbacks filled, not a
                        // copy.
                        source.SetResult(results);
                        break;
                    // A timeout and both cancel statuses all give a canceled task, so awaiting it
                    // throws OperationCanceledException rather than a WMI error.
                    case ManagementStatus.Timedout:
                    case ManagementStatus.OperationCanceled:
                    case ManagementStatus.CallCanceled:
                        source.SetCanceled();
                        break;
                    case ManagementStatus.OutOfMemory:
                        source.SetException(new OutOfMemoryException("The WMI interface denoted an out-of-memory condition while executing the WMI query asynchronously. " + $"(Status: '{args.Status}', HResult: '{(int)args.Status:D}')"));
                        break;
                    // Any other status becomes a ManagementException, with the numeric status code
                    // included in its message.
                    default:
                        source.SetException(new ManagementException("Failed during asynchronous WMI query. " + $"(Status: '{args.Status}', HResult: '{(int)args.Status:D}')"));
                        break;
                }
            };

            // Execute the asynchronous search operation
            searcher.Get(observer);

            // Match the cancellation token to our TCS and cancel the running search
            if (cancellationToken.CanBeCanceled)
            {
                // Passing false means the callback is not posted to the caller's synchronization
                // context. The registration is disposed after the await, so the token no longer
                // reaches the observer once the query has finished.
                using (cancellationToken.Register(() => observer.Cancel(), false))
                {
                    // Return our observer task
                    return await source.Task.ConfigureAwait(false);
                }
            }

            // Return our observer task
            return await source.Task.ConfigureAwait(false);
        }
    }
}
