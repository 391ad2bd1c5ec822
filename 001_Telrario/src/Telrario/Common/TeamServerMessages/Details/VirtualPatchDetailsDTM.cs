namespace Telrario.Common.TeamServerMessages.Details
{
    using System.Runtime.Serialization;
    using Telrario;

    /* This is a DataContract : Any changes made here must be in sync with TS. Thank You */

    [DataContract]
    public class VirtualPatchDetailsDTM
    {
        /// <summary>
        /// The wire value stays a string; no GUID parsing happens here, so any text passes through
        /// unchanged.
        /// </summary>
        [DataMember(Name = "uuid")]
        public string Uuid { get; set; }
    }
}
