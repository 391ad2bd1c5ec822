using System.Net.Http;
using Newtonsoft.Json;

namespace RestEase
{
    /// <summary>
    /// Class defining an implementation of <see cref="ResponseDeserializer" /> which deserializes the response as JSON using Json.NET.
    /// </summary>
    public class JsonResponseDeserializer : ResponseDeserializer
    {
        /// <summary>
        /// Gets or sets the serializer settings.
        /// </summary>
        public JsonSerializerSettings JsonSerializerSettings { get; set; }

        /// <inheritdoc />
        public override T Deserialize<T>(string content, HttpResponseMessage response, ResponseDeserializerInfo info)
        {
            // Only the content string is read, and response and info are ignored. Null settings
            // mean Json.NET defaults.
            return JsonConvert.DeserializeObject<T>(content, this.JsonSerializerSettings);
        }
    }
}
