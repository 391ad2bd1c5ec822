using System;
using System.Net;

namespace Telrario.TeamServer
{
    public enum ResponseStatus
    {
        Success,
        Failure,
        AuthError,
        AuthenticationError,
        RetryNeeded,
        AppArchived
    }

    /// <summary>
    /// What a request made of the team server's reply. A response starts as a Failure until the
    /// request's processing sets another status; one made without a reply carries no code or URL.
    /// </summary>
    public class TeamServerResponse
    {
        public ResponseStatus Status { get; set; } = ResponseStatus.Failure;

        public HttpStatusCode ResponseCode { get; set; } = HttpStatusCode.Unused;

        public string ReasonPhrase { get; set; }

        public string ResponseBody { get; set; }

        /// <summary>
        /// The reply's body as the request deserialized it, if it does.
        /// </summary>
        public object TsObject { get; set; }

        public string Url { get; set; }

        public TeamServerResponse()
        {
        }

        public TeamServerResponse(HttpStatusCode responseCode, string reasonPhrase, Uri url)
        {
            ResponseCode = responseCode;
            ReasonPhrase = reasonPhrase;
            Url = url?.ToString();
        }
    }
}
