/*
 * Serializable custom exception with the usual four constructors, each passing its arguments
 * straight to Exception and adding no state of its own.
 */
using System;
using System.Runtime.Serialization;

namespace Telrario.AgentServices.Exceptions
{
    [Serializable]
    public class WebConfigReadException : Exception
    {
        public WebConfigReadException()
        {
        }

        public WebConfigReadException(string message) : base(message)
        {
        }

        public WebConfigReadException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Runtime deserialization of a [Serializable] exception calls this constructor; the base
        /// class restores the message and inner exception.
        /// </summary>
        protected WebConfigReadException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
