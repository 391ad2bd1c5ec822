namespace Telrario.Common.TeamServerMessages.Details
{
    using System.Runtime.Serialization;
    using Telrario;

    /* This is a DataContract : Any changes made here must be in sync with TS. Thank You */

    [DataContract]
    public record XSSMatchDTM
    {
        /// <summary>
        /// Both positions are plain ints with no range check here, so negative or out-of-bounds
        /// values are sent as given.
        /// </summary>
        [DataMember(Name = "evidenceStart")]
        public int EvidenceStart { get; set; }

        [DataMember(Name = "evidence")]
        public string Evidence { get; set; }

        [DataMember(Name = "offset")]
        public int Offset { get; set; }
    }
}
