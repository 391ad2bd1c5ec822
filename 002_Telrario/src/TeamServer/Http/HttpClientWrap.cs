using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Telrario.Common.Configurations;
using Telrario.Common.Logs;
using Telrario.TeamServer.Requests;
using Telrario.TeamServer.Utilities;

namespace Telrario.TeamServer.Http
{
    /// <summary>
    /// Sends a request to the team server named by api.url: the request's ServicePath is resolved
    /// against that URL and sent with the request's verb, content type and body. Every request
    /// carries the API-Key header (api.api_key) and, when api.user_name and api.service_key are both
    /// set, an Authorization header holding base64("user_name:service_key"). The request turns the
    /// reply into a TeamServerResponse.
    /// </summary>
    public class HttpClientWrap : IHttpClientWrap
    {
        private static readonly ILogger Logger = NLogManager.CreateLogger("HttpClientWrap");

        private readonly HttpClient _httpClient = new HttpClient();
        private readonly Uri _baseUri;

        public HttpClientWrap(IConfiguration configuration, ITlsConfigHelper tlsConfigHelper)
        {
            var tlsConfig = tlsConfigHelper.Get();
            if (tlsConfig.IsSetAndValid)
            {
                ServicePointManager.SecurityProtocol = tlsConfig.Protocol;
            }

            var url = configuration.GetStringValue("api.url");
            if (Uri.TryCreate(url, UriKind.Absolute, out var baseUri)
                && (baseUri.Scheme == Uri.UriSchemeHttp || baseUri.Scheme == Uri.UriSchemeHttps))
            {
                _baseUri = baseUri;
            }
            else
            {
                Logger.Error($"The setting 'api.url' ('{url}') is not an absolute http or https URL. Nothing will be sent to the team server.");
            }

            var apiKey = configuration.GetStringValue("api.api_key");
            if (!string.IsNullOrEmpty(apiKey))
            {
                _httpClient.DefaultRequestHeaders.TryAddWithoutValidation("API-Key", apiKey);
            }

            var userName = configuration.GetStringValue("api.user_name");
            var serviceKey = configuration.GetStringValue("api.service_key");
            if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(serviceKey))
            {
                _httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + serviceKey)));
            }
        }

        public bool IsValid() => _baseUri != null;

        /// <summary>
        /// Blocks until the reply is processed; a failed send throws an AggregateException.
        /// </summary>
        public TeamServerResponse Send(ITeamServerRequest request)
        {
            using (var message = CreateRequestMessage(request))
            using (var response = _httpClient.SendAsync(message).Result)
            {
                return request.ProcessHttpResponse(TelrarioHttpResponseMessage.Create(response));
            }
        }

        public async Task<TeamServerResponse> SendAsync(ITeamServerRequest request, CancellationToken cancellationToken)
        {
            using (var message = CreateRequestMessage(request))
            using (var response = await _httpClient.SendAsync(message, cancellationToken).ConfigureAwait(false))
            {
                return await request.ProcessHttpResponseAsync(TelrarioHttpResponseMessage.Create(response)).ConfigureAwait(false);
            }
        }

        private HttpRequestMessage CreateRequestMessage(ITeamServerRequest request)
        {
            var message = new HttpRequestMessage(
                new HttpMethod(request.HttpVerb.ToString().ToUpperInvariant()),
                new Uri(_baseUri, request.ServicePath));

            var body = request.GetRequestBody();
            if (body != null)
            {
                message.Content = new StreamContent(body);
                message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(request.ContentType);
            }

            return message;
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }
    }
}
