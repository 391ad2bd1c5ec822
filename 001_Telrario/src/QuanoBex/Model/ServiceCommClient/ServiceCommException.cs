/*
 * Exception that PipeCommClient throws in place of communication and timeout failures, keeping the
 * original as the inner exception; the protected constructor supports serialization under the
 * Serializable attribute.
 */
using System;
using System.Runtime.Serialization;

namespace QuanoBex.Model.ServiceCommClient
{
    [Serializable]
    public class ServiceCommException : Exception
    {
        public ServiceCommException()
        {
        }

        public ServiceCommException(string message)
            : base(message)
        {
        }

        public ServiceCommException(string message, Exception ex)
            : base(message, ex)
        {
        }

        protected ServiceCommException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
