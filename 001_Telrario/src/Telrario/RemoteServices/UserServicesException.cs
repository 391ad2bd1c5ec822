/*
 * Exception raised for failures in the remote services, such as unreadable IIS registry values; it
 * offers the standard constructors and is serializable.
 */
using System;
using System.Runtime.Serialization;

namespace Telrario.RemoteServices
{
    [Serializable]
    public class UserServicesException : Exception
    {
        public UserServicesException()
            : base()
        {
        }

        public UserServicesException(string message)
            : base(message)
        {
        }

        public UserServicesException(string message, System.Exception ex)
            : base(message, ex)
        {
        }

        /// <summary>
        /// Used by runtime serialization to rebuild the exception from stored data.
        /// </summary>
        protected UserServicesException(SerializationInfo serializationInfo,
            StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        { }
    }
}
