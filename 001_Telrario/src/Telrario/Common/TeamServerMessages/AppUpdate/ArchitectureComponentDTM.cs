namespace Telrario.Common.TeamServerMessages.AppUpdate
{
    using System.Runtime.Serialization;
    using Telrario;

    /* This is a DataContract : Any changes made here must be in sync with TS. Thank You */

    [DataContract]
    public class ArchitectureComponentDTM
    {
        [DataMember(Name = "remoteHost")]
        public string RemoteHost { get; set; }

        /// <summary>
        /// Sent as a string, not a number, so the server must accept text here.
        /// </summary>
        [DataMember(Name = "remotePort")]
        public string RemotePort { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "url")]
        public string Url { get; set; }

        [DataMember(Name = "vendor")]
        public string Vendor { get; set; }
    }
}
