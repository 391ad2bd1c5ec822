/*
 * Pairs a library's SHA-1 hash with a count, serialized as "sha1" and "count".
 */
using System.Runtime.Serialization;

namespace Telrario.Common.TeamServerMessages.ApplicationActivity
{
    [DataContract]
    public class ApplicationInventoryLibrary
    {
        [DataMember(Name = "sha1")]
        public string Sha1 { get; set; }

        [DataMember(Name = "count")]
        public long Count { get; set; }
    }
}
