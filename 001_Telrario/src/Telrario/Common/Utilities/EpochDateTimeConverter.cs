/*
 * Maps JSON integer epoch values to DateTime or DateTimeOffset, including their nullable forms,
 * and writes them back as integers through DateTimeUtil, so reading and writing share one epoch
 * convention.
 */
using System;
using Newtonsoft.Json;

namespace Telrario.Common.Utilities
{
    /// <summary>
    /// Class to convert an object to epoch-time.
    /// </summary>
    public class EpochDateTimeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime) ||
                objectType == typeof(DateTime?) ||
                objectType == typeof(DateTimeOffset) ||
                objectType == typeof(DateTimeOffset?);
        }

        public override object ReadJson(JsonReader reader,
            Type objectType,
            Object existingValue,
            JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                // A JSON null is accepted only for nullable targets, so a null bound to a plain
                // DateTime or DateTimeOffset throws instead of yielding a default value.
                if (objectType != typeof(DateTime?) && objectType != typeof(DateTimeOffset?))
                {
                    throw new JsonSerializationException(string.Format("Cannot convert null value to {0}", objectType));
                }
                return null;
            }

            if (reader.TokenType == JsonToken.Integer)
            {
                var returnValue = DateTimeUtil.ConvertFromEpochTime((long)reader.Value);
                // GetUnderlyingType returns null for non-nullable types, so both DateTimeOffset
                // and DateTimeOffset? reach the DateTimeOffset branch.
                var targetType = Nullable.GetUnderlyingType(objectType) ?? objectType;
                if (targetType == typeof(DateTimeOffset))
                {
                    return new DateTimeOffset(returnValue);
                }
                return returnValue;
            }

            // Any other token, such as a string or float, is rejected.
            throw new JsonSerializationException("Must be a long integer value");
        }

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

            // A DateTimeOffset is reduced to its UTC DateTime first, so its offset is not written.
            DateTime date = value is DateTimeOffset offset ? offset.UtcDateTime : (DateTime)value;
            writer.WriteValue(DateTimeUtil.ConvertToEpochTime(date));
        }
    }
}
