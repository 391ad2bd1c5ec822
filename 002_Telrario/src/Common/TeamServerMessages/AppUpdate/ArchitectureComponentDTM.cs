/*
 * Describes one architecture component as five strings under lowercase keys; RemotePort is a
 * string too, so no numeric range is enforced here.
 */
using System;
using System.Runtime.Serialization;

namespace Telrario.Common.TeamServerMessages.AppUpdate {
  [DataContract]
  public class ArchitectureComponentDTM {
    [DataMember(Name = "remoteHost")]
    public string RemoteHost { get; set; }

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
