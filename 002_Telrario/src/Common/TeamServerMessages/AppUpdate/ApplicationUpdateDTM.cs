/*
 * Carries an application update as a data contract, and each property is serialized under the
 * lowercase key given in its DataMember name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telrario.Common.TeamServerMessages.AppUpdate {
  [DataContract]
  public class ApplicationUpdateDTM {
    [DataMember(Name = "components")]
    public List<ArchitectureComponentDTM> Components { get; set; }

    /// <summary>
    /// Unsigned, so a negative coverage value cannot be carried.
    /// </summary>
    [DataMember(Name = "coverage")]
    public ulong Coverage { get; set; }

    [DataMember(Name = "libraries")]
    public List<LibraryDTM> Libraries { get; set; }

    [DataMember(Name = "platform")]
    public PlatformDTM Platform { get; set; }

    [DataMember(Name = "technologies")]
    public List<string> Technologies { get; set; }

    [DataMember(Name = "timestamp")]
    public long Timestamp { get; set; }
  }
}
