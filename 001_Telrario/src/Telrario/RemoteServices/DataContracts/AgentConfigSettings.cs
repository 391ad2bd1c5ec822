/*
 * Carries agent configuration as a data contract; the Order values fix the member sequence when
 * serialized.
 */
using System.Runtime.Serialization;

namespace Telrario.RemoteServices.DataContracts
{
    [DataContract]
    public class AgentConfigSettings
    {
        [DataMember(Order = 0)]
        public string TeamServerLoginUrl { get; set; }

        [DataMember(Order = 1)]
        public string TelrarioDataDirectory { get; set; }
    }
}
