/*
 * Copies the status, reason phrase, request URI and content of an HttpResponseMessage into a
 * settable object that the request classes read when interpreting a reply. The content is shared
 * by reference.
 */
using System.Net;
using System.Net.Http;

namespace Telrario.TeamServer.Requests
{
	public class TelrarioHttpResponseMessage
	{
		public HttpStatusCode StatusCode { get; set; }

		public string ReasonPhrase { get; set; }

		public System.Uri RequestUri { get; set; }

		public HttpContent Content { get; set; }

		public static TelrarioHttpResponseMessage Create(HttpResponseMessage message)
		{
			return new TelrarioHttpResponseMessage()
			{
				StatusCode = message.StatusCode,
				ReasonPhrase = message.ReasonPhrase,
				RequestUri = message.RequestMessage.RequestUri,
				Content = message.Content
			};
		}
    }
}
