using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Telrario.Common.TeamServerMessages.ApplicationActivity
{
    [DataContract]
    public class AttackerActivity
    {
        [DataMember(Name = "source")]
        public AttackerSource Source { get; set; }

        /// <summary>
        /// This is the serialized form of the concurrent dictionary
        /// </summary>
        [DataMember(Name = "protectionRules")]
        public Dictionary<string, ProtectionRuleActivity> ActivityByRuleDictionary { get; set; }

        /// <summary>
        /// Concurrent dictionaries aren't serializable with DataContract (see https://stackoverflow.com/a/15512149)
        ///
        /// We're manually serializing it into an equivalent dictionary
        /// Anyone working with the serialized form should expect the same data
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public ConcurrentDictionary<string, ProtectionRuleActivity> ActivityByRule { get; set; }
    }
}
