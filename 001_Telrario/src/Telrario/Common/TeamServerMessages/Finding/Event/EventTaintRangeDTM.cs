/*
 * Data contract pairing a taint tag with a range string, normalizing two LDAP tag spellings when
 * Tag is assigned.
 */
namespace Telrario.Common.TeamServerMessages.Finding.Event
{
  [System.Runtime.Serialization.DataContract]
  public class EventTaintRangeDTM
  {
    [System.Runtime.Serialization.DataMember(Name = "tag")]
    public string Tag
    {
      get => this._convertedTag;
      // "LDAP_DN_ENCODED" and "LDAP_FILTER_ENCODED" are both stored as "LDAP_ENCODED". Every other
      // value, including null, is stored unchanged.
      set => this._convertedTag = value == "LDAP_DN_ENCODED" || value == "LDAP_FILTER_ENCODED" ? "LDAP_ENCODED" : value;
    }

    [System.Runtime.Serialization.DataMember(Name = "range")]
    public string Range { get; set; }

    [System.Runtime.Serialization.IgnoreDataMember]
    private string _convertedTag;

    public EventTaintRangeDTM()
    {
      this.Tag = "";
      this.Range = "";
    }
  }
}
