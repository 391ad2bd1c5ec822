/*
 * Immutable data-contract record describing one architecture component by URL, type, remote host,
 * port and vendor, all as strings, the port included.
 */
using System.Runtime.Serialization;

namespace Telrario.Common.TeamServerMessages.ApplicationActivity
{
    [DataContract]
    public record ApplicationInventoryComponent
    {
        [DataMember(Name = "url")]
        public string Url { get; init; }

        [DataMember(Name = "type")]
        public string Type { get; init; }

        [DataMember(Name = "remoteHost")]
        public string RemoteHost { get; init; }

        [DataMember(Name = "remotePort")]
        public string RemotePort { get; init; }

        [DataMember(Name = "vendor")]
        public string Vendor { get; init; }

        public ApplicationInventoryComponent(
            string url,
            string type,
            string remoteHost,
            string remotePort,
            string vendor)
        {
            Url = url;
            Type = type;
            RemoteHost = remoteHost;
            RemotePort = remotePort;
            Vendor = vendor;
        }

        /// <summary>
        /// Leaves every property null, and object initializers can still set them because the
        /// setters are init-only.
        /// </summary>
        public ApplicationInventoryComponent()
        {
        }
    }
}
