/*
 * One match record: an evidence string with two integer positions, evidenceStart and offset,
 * serialized under those keys.
 */
using System.Runtime.Serialization;

namespace Telrario.Common.TeamServerMessages.Details {
  [DataContract]
  public record XSSMatchDTM {
    [DataMember(Name = "evidenceStart")]
    public int EvidenceStart { get; set; }

    [DataMember(Name = "evidence")]
    public string Evidence { get; set; }

    [DataMember(Name = "offset")]
    public int Offset { get; set; }
  }
}
