namespace Telrario.Common.TeamServerMessages.Details
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Telrario;

    /* This is a DataContract : Any changes made here must be in sync with TS. Thank You */

    [DataContract]
    public record XSSDetailsDTM
    {
        [DataMember(Name = "input")]
        public string Input { get; set; }

        /// <summary>
        /// Each match carries its own evidence; an empty list and a null list serialize
        /// differently.
        /// </summary>
        [DataMember(Name = "matches")]
        public List<XSSMatchDTM> Matches { get; set; }
    }
}
