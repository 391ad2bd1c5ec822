/*
 * Pairs an input string with a list of XSSMatchDTM entries, serialized under the keys input and
 * matches.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telrario.Common.TeamServerMessages.Details {
  [DataContract]
  public record XSSDetailsDTM {
    [DataMember(Name = "input")]
    public string Input { get; set; }

    [DataMember(Name = "matches")]
    public List<XSSMatchDTM> Matches { get; set; }
  }
}
