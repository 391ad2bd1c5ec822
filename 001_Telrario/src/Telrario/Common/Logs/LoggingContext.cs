using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Telrario.Common.Logs
{
    /// <summary>
    /// Public facade over the NLog "correlation context" that governs setting the activity Id.
    /// </summary>
    public static class LoggingContext
    {
        /// <summary>
        /// One generator shared by all callers of CreateCorrelationScope.
        /// </summary>
        private static readonly CorrelationIdGenerator IdGenerator = new CorrelationIdGenerator();

        /// <summary>
        /// The ActivityId is stored in one or more stacks that we refresh with the IID every time a new activity is created.
        /// </summary>
        private static readonly AsyncLocal<Stack<CorrelationId>> CurrentCorrelationStack = new AsyncLocal<Stack<CorrelationId>>();

        /// <summary>
        /// Creates a correlation Id scope: Sets the activity ID and returns a scope that disposes of it when disposed by the caller.
        /// </summary>
        public static IDisposable CreateCorrelationScope()
        {
            return CreateCorrelationScopeWithId(IdGenerator.Next());
        }

        /// <summary>
        /// Creates a correlation Id scope: Sets the activity ID and returns a scope that disposes of it when disposed by the caller.
        /// </summary>
        public static IDisposable CreateCorrelationScopeWithId(CorrelationId correlationId)
        {
            // AsyncLocal gives each async flow its own stack reference; flows started from this
            // one share that reference, so the stack is copied rather than changed in place.
            var stack = CurrentCorrelationStack.Value;

            // Storing the new stack here makes it visible to this flow and to flows started from
            // it afterwards, while flows that share the old one keep it unchanged.
            stack = stack is null ? new Stack<CorrelationId>(1) : new Stack<CorrelationId>(stack.Reverse());
            CurrentCorrelationStack.Value = stack;

            // Nested scopes push on top, so disposing the inner one restores the outer id.
            stack.Push(correlationId);
            CorrelationIdContext.Current = correlationId;

            // The static local function captures nothing; on dispose it reads whichever stack the
            // disposing flow sees.
            return new DisposableAction(Action);

            static void Action()
            {
                var stack = CurrentCorrelationStack.Value;

                if (stack != null)
                {
                    // An empty or missing stack makes disposal a no-op, so extra disposals cannot
                    // throw.
                    if (stack.Count > 0)
                    {
                        // Popped from a copy, so flows sharing the stack keep their ids.
                        stack = new Stack<CorrelationId>(stack.Reverse());
                        CurrentCorrelationStack.Value = stack;
                        stack.Pop();

                        if (stack.Count > 0)
                        {
                            // This shouldn't happen since the scope is expected to be short-duration, but
                            // may happen in some edge cases cases and must be handled.
                            CorrelationIdContext.Current = stack.Peek();
                        }
                        else
                        {
                            // Clearing both the context and the AsyncLocal means the next scope in
                            // this flow starts a fresh stack.
                            CorrelationIdContext.Current = default;
                            CurrentCorrelationStack.Value = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Completely passive on-stack class that invokes the method on dispose, with a bool <see cref="_disposed"/> to manage state.
        /// </summary>
        private class DisposableAction : IDisposable
        {
            private readonly Action _action;
            private bool _disposed = false;

            public DisposableAction(Action action) => _action = action;

            public void Dispose()
            {
                // Guards against popping another scope's id if Dispose is called twice.
                if (!_disposed)
                {
                    _disposed = true;
                    _action();
                }
            }
        }
    }
}
