/*
 * Exception type for profiler setup failures, with the standard constructors including the
 * serialization one.
 */
using System;
using System.Runtime.Serialization;

#nullable enable

namespace Telrario.AgentServices.SensorEngine.SensorSetup
{
    [Serializable]
    public class ProfilerSetupException : Exception
    {
        public ProfilerSetupException() { }
        public ProfilerSetupException(string message) : base(message) { }
        public ProfilerSetupException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Lets the exception be rebuilt from serialized data, which the Serializable attribute
        /// relies on.
        /// </summary>
        protected ProfilerSetupException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
