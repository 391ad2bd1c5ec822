using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telrario.Common.TeamServerMessages.ServerSupplementalData
{
    /// <summary>
    /// Host properties sent with a server update; CustomProperties carries the values that have no
    /// field of their own (os.version, processor, host.memorykb, AppPools, ...).
    /// </summary>
    [DataContract]
    public class ServerSupplementalData
    {
        [DataMember(Name = "containerName")]
        public string ContainerName { get; set; }

        [DataMember(Name = "containerVersion")]
        public string ContainerVersion { get; set; }

        [DataMember(Name = "osName")]
        public string OSName { get; set; }

        [DataMember(Name = "dotNetVersion")]
        public string DotNetVersion { get; set; }

        [DataMember(Name = "cpuArchitecture")]
        public string CPUArchitecture { get; set; }

        [DataMember(Name = "customProperties")]
        public Dictionary<string, object> CustomProperties { get; set; } = new Dictionary<string, object>();
    }
}
