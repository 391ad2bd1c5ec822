using Newtonsoft.Json;

namespace Telrario.AgentServices.Pipes.Messages
{
    /// <summary>
    /// Deserialized from the agent's status message; Status is cast to AppPoolStatus when applied.
    /// </summary>
    public class ProfilerStatusMessage
    {
        /// <summary>
        /// Gets or sets the application pool name.
        /// </summary>
        public string AppPoolName { get; set; }

        /// <summary>
        /// Gets or sets the application pool running status.
        /// </summary>
        public int Status { get; set; }
    }
}
