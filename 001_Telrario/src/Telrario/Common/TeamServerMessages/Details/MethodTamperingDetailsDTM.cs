/*
 * Data contract pairing a method string with an integer responseCode, which defaults to 0 until
 * set.
 */
namespace Telrario.Common.TeamServerMessages.Details
{
  [System.Runtime.Serialization.DataContract]
  public class MethodTamperingDetailsDTM
  {
    [System.Runtime.Serialization.DataMember(Name = "method")]
    public string Method { get; set; }

    [System.Runtime.Serialization.DataMember(Name = "responseCode")]
    public int ResponseCode { get; set; }
  }
}
