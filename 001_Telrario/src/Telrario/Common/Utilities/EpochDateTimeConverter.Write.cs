using System;
using Newtonsoft.Json;

namespace Telrario.Common.Utilities
{
    public partial class EpochDateTimeConverter
    {
        /// <summary>
        /// Writes the value as milliseconds since 1970-01-01 UTC, the form ReadJson accepts.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            DateTime date = value is DateTimeOffset offset ? offset.UtcDateTime : (DateTime)value;
            writer.WriteValue(DateTimeUtil.ConvertToEpochTime(date));
        }
    }
}
