namespace Telrario.Common.TeamServerMessages.Details
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Telrario;

    /* This is a DataContract : Any changes made here must be in sync with TS. Thank You */

    [DataContract]
    public record XxeDetailsDTM
    {
        [DataMember(Name = "xml")]
        public string Xml { get; set; }

        /// <summary>
        /// Entities declared in the document; these can be present even when nothing was resolved,
        /// so keep both lists.
        /// </summary>
        [DataMember(Name = "declaredEntities")]
        public List<DeclaredEntity> DeclaredEntities { get; set; }

        /// <summary>
        /// A null list is serialized as null rather than an empty array, so callers should decide
        /// which one the server expects.
        /// </summary>
        [DataMember(Name = "entitiesResolved")]
        public List<ExternalEntity> EntitiesResolved { get; set; }
    }
}
