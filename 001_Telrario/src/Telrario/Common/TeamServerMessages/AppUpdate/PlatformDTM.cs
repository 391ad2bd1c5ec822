/*
 * Describes the host platform as separate build, major, minor and service-pack strings plus a list
 * of update strings, serialized under its DataMember names.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telrario.Common.TeamServerMessages.AppUpdate
{
    [DataContract]
    public class PlatformDTM
    {
        [DataMember(Name = "build")]
        public string Build { get; set; }

        [DataMember(Name = "major")]
        public string Major { get; set; }

        [DataMember(Name = "minor")]
        public string Minor { get; set; }

        [DataMember(Name = "servicePack")]
        public string ServicePack { get; set; }

        [DataMember(Name = "updates")]
        public List<string> Updates { get; set; }
    }
}
