/*
 * Record holding an XML string and two lists, declared entities and resolved external entities,
 * each serialized under its DataMember key.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telrario.Common.TeamServerMessages.Details {
  [DataContract]
  public record XxeDetailsDTM {
    [DataMember(Name = "xml")]
    public string Xml { get; set; }

    [DataMember(Name = "declaredEntities")]
    public List<DeclaredEntity> DeclaredEntities { get; set; }

    [DataMember(Name = "entitiesResolved")]
    public List<ExternalEntity> EntitiesResolved { get; set; }
  }
}
