/*
 * Exception type for process-environment problems, with the usual constructors: empty, message,
 * message with inner exception, and serialization.
 */
namespace Telrario.AgentServices.Utilities
{
    using System;
    using System.Runtime.Serialization;

    /// <inheritdoc />
    /// <summary>
    /// Process environment issue.
    /// </summary>
    [Serializable]
    public class ProcessEnvironmentException : Exception
    {
        public ProcessEnvironmentException()
        {
        }

        public ProcessEnvironmentException(string message)
            : base(message)
        {
        }

        public ProcessEnvironmentException(string message, Exception ex)
            : base(message, ex)
        {
        }

        /// <summary>
        /// Lets the serialization runtime rebuild the exception from stored data, which the
        /// Serializable attribute relies on.
        /// </summary>
        protected ProcessEnvironmentException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
