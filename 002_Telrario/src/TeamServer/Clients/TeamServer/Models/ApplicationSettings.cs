/*
 * Maps application settings to and from JSON through Json.NET: protect, assess, exclusions and
 * sensitive data masking sections plus a session id, each under the snake_case name given in its
 * JsonProperty.
 */
using Newtonsoft.Json;

namespace Telrario.TeamServer.Clients.TeamServer.Models
{
    public class ApplicationSettings
    {
        [JsonProperty("protect")]
        public ApplicationSettingsProtect Protect { get; set; }

        [JsonProperty("assess")]
        public ApplicationSettingsAssess Assess { get; set; }

        [JsonProperty("exclusions")]
        public ApplicationSettingsExclusions Exclusions { get; set; }

        [JsonProperty("sensitive_data_masking_policy")]
        public SensitiveDataPolicy SensitiveDataMaskingPolicy { get; set; }

        [JsonProperty("session_id")]
        public string SessionId { get; set; }
    }
}
