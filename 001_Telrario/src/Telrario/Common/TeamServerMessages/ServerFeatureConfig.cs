using System.Runtime.Serialization;

namespace Telrario.Common.TeamServerMessages
{
    /// <summary>
    /// The server's feature configuration, as the team server answers a server startup message.
    /// </summary>
    [DataContract]
    public class ServerFeatureConfig
    {
    }
}
