/*
 * Record pairing a UserInputDTM with a command flag and a deserializer name string, each
 * serialized under its DataMember key.
 */
using System.Runtime.Serialization;
using Telrario.Common.TeamServerMessages.ApplicationActivity;


namespace Telrario.Common.TeamServerMessages.Details {
  [DataContract]
  public record UntrustedDeserializationDetailsDTM {
    [DataMember(Name = "input")]
    public UserInputDTM Input { get; set; }

    [DataMember(Name = "isCommand")]
    public bool IsCommand { get; set; }

    [DataMember(Name = "deserializer")]
    public string Deserializer { get; set; }
  }
}
