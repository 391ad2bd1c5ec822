/*
 * JSON body of one exception report, with property names fixed by JsonProperty so renaming a C#
 * property leaves the wire format unchanged.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Telrario.Common.Telemetry.Clients
{
    public class SubmitExceptionReportPayLoad
    {
        [JsonProperty("timestamp")]
        public DateTimeOffset Timestamp { get; set; }

        [JsonProperty("instance")]
        public string Instance { get; set; }

        /// <summary>
        /// Tags starts as an empty dictionary, so a report whose tags are never set serializes as
        /// {} rather than null.
        /// </summary>
        [JsonProperty("tags")]
        public IReadOnlyDictionary<string, string> Tags { get; set; } = new Dictionary<string, string>();

        [JsonProperty("logger")]
        public string Logger { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("exceptionType")]
        public string ExceptionType { get; set; }

        [JsonProperty("stackTrace")]
        public string StackTrace { get; set; }

        [JsonProperty("occurrences")]
        public int Occurrences { get; set; }
    }
}
