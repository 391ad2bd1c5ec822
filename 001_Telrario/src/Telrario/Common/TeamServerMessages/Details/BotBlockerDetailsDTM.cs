/*
 * Data contract with two string members, "bot" and "userAgent", both left null unless a caller
 * sets them.
 */
namespace Telrario.Common.TeamServerMessages.Details
{
  [System.Runtime.Serialization.DataContract]
  public class BotBlockerDetailsDTM
  {
    [System.Runtime.Serialization.DataMember(Name = "bot")]
    public string Bot { get; set; }

    [System.Runtime.Serialization.DataMember(Name = "userAgent")]
    public string UserAgent { get; set; }
  }
}
