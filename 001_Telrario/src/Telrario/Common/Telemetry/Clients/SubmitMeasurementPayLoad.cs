/*
 * Holds one measurement sent in the SubmitMeasurement body; the JsonProperty attributes fix the
 * lowercase JSON keys, the constructor sets timestamp and instance, and tags and fields start as
 * empty dictionaries rather than null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Telrario.Common.Telemetry.Clients
{
    public class SubmitMeasurementPayLoad
    {
        [JsonProperty("timestamp")]
        public DateTimeOffset Timestamp { get; set; }

        [JsonProperty("instance")]
        public string Instance { get; set; }

        [JsonProperty("tags")]
        public IReadOnlyDictionary<string, string> Tags { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Fields hold the numeric values as decimal, while tags carry string labels.
        /// </summary>
        [JsonProperty("fields")]
        public IReadOnlyDictionary<string, decimal> Fields { get; set; } = new Dictionary<string, decimal>();


        public SubmitMeasurementPayLoad(DateTimeOffset timestamp, string instance)
        {
            Timestamp = timestamp;
            Instance = instance;
        }
    }
}
