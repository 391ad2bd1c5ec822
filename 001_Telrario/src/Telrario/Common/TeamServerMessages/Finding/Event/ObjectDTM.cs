/*
 * Data contract for a value together with a tracked flag, an integer hash and its list of
 * EventTaintRangeDTM entries.
 */
using System.Collections.Generic;

namespace Telrario.Common.TeamServerMessages.Finding.Event
{
  [System.Runtime.Serialization.DataContract]
  public class ObjectDTM
  {
    [System.Runtime.Serialization.DataMember(Name = "tracked")]
    public bool Tracked { get; set; }

    [System.Runtime.Serialization.DataMember(Name = "hash")]
    public int Hash { get; set; }

    [System.Runtime.Serialization.DataMember(Name = "value")]
    public string Value { get; set; }

    [System.Runtime.Serialization.DataMember(Name = "ranges")]
    public List<EventTaintRangeDTM> Ranges { get; set; }

    /// <summary>
    /// Value and Ranges start empty rather than null. Tracked stays false and Hash stays 0 until
    /// set.
    /// </summary>
    public ObjectDTM()
    {
      this.Value = "";
      this.Ranges = new List<EventTaintRangeDTM>();
    }
  }
}
