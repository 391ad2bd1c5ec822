using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace RestEase
{
    /// <summary>
    /// Class defining an implementation of <see cref="RequestBodySerializer" /> which serializes the body as JSON using Json.NET.
    /// </summary>
    public class JsonRequestBodySerializer : RequestBodySerializer
    {
        /// <summary>
        /// Gets or sets the serializer settings.
        /// </summary>
        public JsonSerializerSettings JsonSerializerSettings { get; set; }

        /// <inheritdoc />
        public override HttpContent SerializeBody<T>(T body, RequestBodySerializerInfo info)
        {
            // A null body gives null content rather than the JSON text "null".
            if (body is null)
                return null;

            var content = new StringContent(JsonConvert.SerializeObject(body, this.JsonSerializerSettings));
            // StringContent sets text/plain; charset=utf-8 by default. Only the media type is
            // replaced, so the header becomes application/json; charset=utf-8.
            if (content.Headers.ContentType is null)
            {
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            }
            else
            {
                content.Headers.ContentType.MediaType = "application/json";
            }

            return content;
        }
    }
}
