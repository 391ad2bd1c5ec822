using System;
using System.Collections.Generic;

namespace Telrario.Common.Telemetry.Models
{
    /// <summary>
    /// Values to send under a path (e.g. "counters"), with tags added to the default tags.
    /// </summary>
    public class TelemetryMeasurement
    {
        public string Path { get; }

        public DateTimeOffset Timestamp { get; } = DateTimeOffset.UtcNow;

        public IReadOnlyDictionary<string, decimal> Values { get; }

        public IReadOnlyDictionary<string, string> ExtraTags { get; set; } = new Dictionary<string, string>();

        public TelemetryMeasurement(string path, IReadOnlyDictionary<string, decimal> values)
        {
            Path = path;
            Values = values;
        }
    }
}
