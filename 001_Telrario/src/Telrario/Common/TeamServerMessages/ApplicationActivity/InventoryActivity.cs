/*
 * Inventory part of an activity report: lists of browsers, technologies, URLs, libraries and
 * architecture components, plus query, HTTP-call and request counters and a duration in
 * milliseconds.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telrario.Common.TeamServerMessages.ApplicationActivity
{
    [DataContract]
    public class InventoryActivity
    {
        [DataMember(Name = "browsers")]
        public List<string> Browsers { get; set; }
        
        [DataMember(Name = "technologies")]
        public List<string> Technologies { get; set; }
        
        [DataMember(Name = "urls")]
        public List<string> Urls { get; set; }

        /// <summary>
        /// Each library entry carries only a SHA-1 hash and a count.
        /// </summary>
        [DataMember(Name = "libraries")]
        public List<ApplicationInventoryLibrary> Libraries { get; set; }
        
        [DataMember(Name = "architecture")]
        public List<ApplicationInventoryComponent> ArchitectureComponents { get; set; }
        
        [DataMember(Name = "queries")]
        public int QueryCount { get; set; }
        
        [DataMember(Name = "httpCalls")]
        public int HttpCallCount { get; set; }

        /// <summary>
        /// Serialized as "urlCount", separately from the Urls list.
        /// </summary>
        [DataMember(Name = "urlCount")]
        public int RequestCount { get; set; }

        [DataMember(Name = "activityDuration")]
        public long ActivityDurationMs { get; set; }
    }
}
