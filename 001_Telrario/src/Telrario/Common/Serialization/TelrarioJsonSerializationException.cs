using Newtonsoft.Json;

namespace Telrario.Common.Serialization
{
    /// <summary>
    /// Thrown by ConstrainedJsonTextWriter when a value goes past its depth or size limit.
    /// </summary>
    public class TelrarioJsonSerializationException : JsonSerializationException
    {
        public TelrarioJsonSerializationException(string message) : base(message)
        {
        }
    }
}
