/*
 * Defines the records that carry a team server response and a RestEase deserializer that fills
 * them from the HTTP response. For the non-generic record, the body is ignored and only the
 * success flag, status code, Retry-After delta and request URI are taken. For the generic record,
 * the body is also deserialized into its type argument. Any other requested type is deserialized
 * straight from the JSON.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Linq;
using RestEase;
using Newtonsoft.Json;
using Telrario.Common.TeamServerMessages;
using Telrario.Common.Serialization;
using Newtonsoft.Json.Linq;
using Telrario.Common.TeamServerMessages.AppCreate;
using System.Reflection;
using System.Net.NetworkInformation;

namespace Telrario.TeamServer.RestEase
{
    /// <summary>
    /// This strongly-typed response object carries the status and retry information of a TeamServer response.
    /// </summary>
    public record RestEaseTeamServerResponse(bool IsSuccessStatusCode,
                                             HttpStatusCode StatusCode,
                                             TimeSpan? RetryAfterHeaderValue,
                                             Uri RequestUri)
    {
    }

    /// <summary>
    /// This strongly-typed response object carries the status, retry information and content of a TeamServer response.
    /// </summary>
    /// <typeparam name="T">The Content of the response from TeamServer.</typeparam>
    public record RestEaseTeamServerResponse<T>(bool IsSuccessStatusCode,
                                                HttpStatusCode StatusCode,
                                                TimeSpan? RetryAfterHeaderValue,
                                                Uri RequestUri,
                                                T Content)
        : RestEaseTeamServerResponse(IsSuccessStatusCode, StatusCode, RetryAfterHeaderValue, RequestUri)
    {
    }

    /// <inheritdoc/>
    public class TeamServerResponseDeserializer : ResponseDeserializer
    {
        /// <summary>
        /// A JsonSerializerSettings to control the behavior of the TeamServerResponseDeserializer.
        /// </summary>
        public JsonSerializerSettings JsonSerializerSettings { get; set; } = new JsonSerializerSettings();

        /// <summary>
        /// Picks one of three paths by the requested type T. All three paths share
        /// JsonSerializerSettings, so changing it affects every body deserialized here.
        /// </summary>
        public override T Deserialize<T>(string content, HttpResponseMessage response, ResponseDeserializerInfo info)
        {
            // Handle cases where T is RestEaseTeamServerResponse or its generic subclass RestEaseTeamServerResponse<T>
            if (typeof(T) == typeof(RestEaseTeamServerResponse))
            {
                // Delta is null when the Retry-After header is missing or carries a date instead
                // of a number of seconds.
                var retryAfterHeaderValue = response.Headers.RetryAfter?.Delta;
                return (T)(object)new RestEaseTeamServerResponse(response.IsSuccessStatusCode,
                                                                 response.StatusCode,
                                                                 retryAfterHeaderValue,
                                                                 response.RequestMessage.RequestUri);
            }
            else if (typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(RestEaseTeamServerResponse<>))
            {
                // The generic record has exactly one type parameter, which is the type the body is
                // deserialized into.
                var bodyType = typeof(T).GenericTypeArguments.Single();
                var body = JsonConvert.DeserializeObject(content, bodyType, JsonSerializerSettings);

                var retryAfterHeaderValue = response.Headers.RetryAfter?.Delta;
                // The argument array must match the order of the primary constructor's parameters.
                // Reordering the record's parameters breaks this at run time, not at compile time.
                return (T)Activator.CreateInstance(typeof(T), BindingFlags.Public | BindingFlags.Instance, null, new object[] { response.IsSuccessStatusCode,
                                                                                                                                  response.StatusCode,
                                                                                                                                  retryAfterHeaderValue,
                                                                                                                                  response.RequestMessage.RequestUri,
                                                                                                                                  body }, null);
            }
            else
            {
                // Plain types get only the deserialized body, with no status or retry information.
                return JsonConvert.DeserializeObject<T>(content, JsonSerializerSettings);
            }
        }
    }
}
