/*
 * Data contract wrapping a single long identifier, serialized as "id".
 */
namespace Telrario.Common.TeamServerMessages.Finding.Event
{
  [System.Runtime.Serialization.DataContract]
  public class ParentObjectIdDTM
  {
    [System.Runtime.Serialization.DataMember(Name = "id")]
    public long Id { get; set; }
  }
}
