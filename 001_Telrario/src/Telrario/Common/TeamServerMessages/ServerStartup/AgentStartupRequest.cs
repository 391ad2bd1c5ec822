using System.Runtime.Serialization;

namespace Telrario.Common.TeamServerMessages.ServerStartup
{
    /// <summary>
    /// Body of the server startup message; a null Environment is left out of the JSON.
    /// </summary>
    [DataContract]
    public class AgentStartupRequest
    {
        [DataMember(Name = "version")]
        public string Version { get; set; }

        [DataMember(Name = "environment")]
        public ServerEnvironment? Environment { get; set; }

        [DataMember(Name = "tags")]
        public string Tags { get; set; }
    }
}
