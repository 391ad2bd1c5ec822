/*
 * Data contract holding two strings, "ip" and "uuid", with no defaults, so both start null.
 */
namespace Telrario.Common.TeamServerMessages.Details
{
  [System.Runtime.Serialization.DataContract]
  public class IPDenylistDetailsDTM
  {
    [System.Runtime.Serialization.DataMember(Name = "ip")]
    public string Ip { get; set; }

    [System.Runtime.Serialization.DataMember(Name = "uuid")]
    public string Uuid { get; set; }
  }
}
