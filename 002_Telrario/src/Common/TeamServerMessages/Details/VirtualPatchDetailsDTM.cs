/*
 * Holds a single uuid string serialized under the key "uuid".
 */
using System.Runtime.Serialization;

namespace Telrario.Common.TeamServerMessages.Details {
  [DataContract]
  public class VirtualPatchDetailsDTM {
    [DataMember(Name = "uuid")]
    public string Uuid { get; set; }
  }
}
