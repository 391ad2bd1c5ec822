/*
 * Carries one application update as a DataContract holding components, libraries, platform,
 * technologies, a coverage value and a timestamp, with no logic of its own.
 */
namespace Telrario.Common.TeamServerMessages.AppUpdate
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Telrario;

    /* This is a DataContract : Any changes made here must be in sync with TS. Thank You */

    [DataContract]
    public class ApplicationUpdateDTM
    {
        /// <summary>
        /// The Name strings, not the C# property names, are the serialized keys, so renaming a
        /// property leaves the message unchanged while editing a Name changes its format.
        /// </summary>
        [DataMember(Name = "components")]
        public List<ArchitectureComponentDTM> Components { get; set; }

        [DataMember(Name = "coverage")]
        public ulong Coverage { get; set; }

        [DataMember(Name = "libraries")]
        public List<LibraryDTM> Libraries { get; set; }

        [DataMember(Name = "platform")]
        public PlatformDTM Platform { get; set; }

        [DataMember(Name = "technologies")]
        public List<string> Technologies { get; set; }

        [DataMember(Name = "timestamp")]
        public long Timestamp { get; set; }
    }
}
