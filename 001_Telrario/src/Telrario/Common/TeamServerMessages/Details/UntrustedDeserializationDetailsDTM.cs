namespace Telrario.Common.TeamServerMessages.Details
{
    using Telrario.Common.TeamServerMessages.ApplicationActivity;
    using System.Runtime.Serialization;
    using Telrario;

    /* This is a DataContract : Any changes made here must be in sync with TS. Thank You */

    [DataContract]
    public record UntrustedDeserializationDetailsDTM
    {
        /// <summary>
        /// The "input" name is the wire key the server matches, so renaming the property is
        /// harmless but changing Name breaks the contract.
        /// </summary>
        [DataMember(Name = "input")]
        public UserInputDTM Input { get; set; }

        [DataMember(Name = "isCommand")]
        public bool IsCommand { get; set; }

        [DataMember(Name = "deserializer")]
        public string Deserializer { get; set; }
    }
}
