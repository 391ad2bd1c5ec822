/*
 * Wraps Newtonsoft.Json behind three paths: camelCase string and stream serialization that omits
 * nulls, a logging serializer that caps depth and size and collects truncation messages instead of
 * throwing, and byte-array round-tripping with the library's default serializer. These paths do
 * not share settings, so the same object can come out with different property names depending on
 * which one is used.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Telrario.Common.Serialization
{
    /// <summary>
    /// Centralized code for JSON serialization.  Hides the underlying JSON implementation.
    /// </summary>
    public static class JsonUtil
    {
        /// <summary>
        /// The settings feed the JsonConvert string calls and the serializer feeds the stream call;
        /// both carry the same resolver and null handling, so the two produce matching JSON.
        /// </summary>
        private static readonly JsonSerializerSettings TelrarioJsonSettings =
            new JsonSerializerSettings
            {
                ContractResolver = new TelrarioJsonContractResolver(),
                NullValueHandling = NullValueHandling.Ignore,
            };
        private static readonly JsonSerializer TelrarioJsonSerializer =
            new JsonSerializer
            {
                ContractResolver = new TelrarioJsonContractResolver(),
                NullValueHandling = NullValueHandling.Ignore,
            };

        /// <summary>
        /// Serialize an object.
        /// </summary>
        public static string SerializeObject(object obj)
        {
            return JsonConvert.SerializeObject(obj, TelrarioJsonSettings);
        }

        public static void SerializeObject(object obj, Stream stream)
        {
            // leaveOpen is true, so disposing the writers flushes the JSON into the caller's
            // stream without closing it.
            using (StreamWriter streamWriter = new StreamWriter(stream, Encoding.UTF8, 1024, true))
            using (JsonTextWriter writer = new JsonTextWriter(streamWriter))
            {
                TelrarioJsonSerializer.Serialize(writer, obj);
            }
        }

        /// <summary>
        /// Serialize an object with limits on depth and on string size.
        ///
        /// Routes errors to overfilled arrays and dictionaries to a list that
        /// can be logged.
        /// </summary>
        /// <param name="obj">Object to serialize</param>
        /// <param name="truncationErrors">Descriptions of values that are too large to serialize</param>
        /// <returns></returns>
        public static string SerializeObjectSafelyForLogging(
            object obj, List<string> truncationErrors = null)
        {
            // A new settings object per call is needed because ConstrainedJsonTextWriter
            // subscribes its Error handler to it. It leaves out the Telrario resolver, and
            // reference loops are skipped rather than thrown.
            JsonSerializerSettings logSerializerSettings
                = new JsonSerializerSettings
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                };
            // Depth above 12, or more than 5 * 1024 * 1024 = 5,242,880 characters in the
            // StringWriter, makes the writer insert a TRUNCATED comment and raise its limit
            // exception.
            using (StringWriter stringWriter = new StringWriter())
            using (ConstrainedJsonTextWriter writer =
                new ConstrainedJsonTextWriter(
                    stringWriter, logSerializerSettings, maxDepth: 12, maxBytes: 5 * 1024 * 1024))
            {
                // Created after the writer, so the settings it copies already hold the writer's
                // Error handler, which marks limit exceptions as handled and lets serialization
                // carry on.
                JsonSerializer serializer = JsonSerializer.Create(logSerializerSettings);
                serializer.Serialize(writer, obj);

                string s = stringWriter.ToString();
                if (truncationErrors != null)
                {
                    // The writer keeps at most 25 messages, so each call appends no more than
                    // that.
                    truncationErrors.AddRange(writer.TruncationErrors);
                }

                return s;
            }
        }

        /// <summary>
        /// Deserialize an object.
        /// </summary>
        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, TelrarioJsonSettings);
        }

        public static byte[] SerializeToBytes<T>(T target, Encoding encoding)
        {
            using (MemoryStream buffer = new MemoryStream())
            {
                using (var writer = new StreamWriter(buffer, encoding))
                {
                    // Uses a default serializer instead of the camelCase settings, and passes
                    // typeof(T) so the declared type drives the root contract.
                    JsonSerializer.Create()
                        .Serialize(writer, target, typeof(T));
                    // Flush pushes the buffered characters into the MemoryStream before ToArray
                    // copies them.
                    writer.Flush();
                    return buffer.ToArray();
                }
            }
        }

        public static T DeserializeFromBytes<T>(byte[] bytes, Encoding encoding)
        {
            // Read-only view over the array; a null array fails here on bytes.Length.
            MemoryStream stream = new MemoryStream(bytes, 0, bytes.Length, false);
            using (StreamReader sr = new StreamReader(stream, encoding))
            using (JsonTextReader reader = new JsonTextReader(sr))
            {
                var serializer = JsonSerializer.Create();
                return serializer.Deserialize<T>(reader);
            }
        }
    }
}
