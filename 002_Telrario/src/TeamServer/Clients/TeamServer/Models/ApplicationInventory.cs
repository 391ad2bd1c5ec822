/*
 * Defines the JSON shape for reporting an application's discovered routes: a session id plus a
 * list of routes, each given by signature, HTTP verb and URL.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Telrario.TeamServer.Clients.TeamServer.Models
{
    public class ApplicationInventory
    {
        [JsonProperty("session_id")]
        public string SessionId { get; set; }

        [JsonProperty("routes")]
        public List<DiscoveredRoute> Routes { get; set; }
    }

    public class DiscoveredRoute
    {
        [JsonProperty("signature")]
        public string Signature { get; set; }

        [JsonProperty("verb")]
        public string Verb { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        /// <summary>
        /// There is no parameterless constructor, so Json.NET builds instances through this one
        /// when deserializing, matching each parameter to a JSON property by name.
        /// </summary>
        public DiscoveredRoute(string signature, string verb, string url)
        {
            Signature = signature;
            Verb = verb;
            Url = url;
        }
    }
}
