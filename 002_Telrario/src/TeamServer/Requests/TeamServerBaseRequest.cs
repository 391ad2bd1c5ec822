/*
 * Defines the contract for a team server request and a base class that supplies its defaults. The
 * interface exposes what an HTTP call needs (verb, content type, service path, body stream) and
 * takes the response back for parsing, synchronously or asynchronously. The base class defaults to
 * PUT, text/xml and no body, and leaves the preflight flag, path and response handling to
 * subclasses.
 */
using Telrario.Common.Utilities;
using Telrario.Common.TeamServerMessages.Details;
using Telrario.TeamServer.Interfaces;
using Telrario.TeamServer.Utilities;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Telrario.TeamServer.Requests
{
	public interface ITeamServerRequest
	{
		string Fate { get; set; }

		TeamServerBaseRequest.HttpRequestMethod HttpVerb { get; }

		string ContentType { get; }

		bool RequiresPreflight { get; }

		SensorsApplicationInfo Application { get; set; }

		Stream GetRequestBody();

		string ServicePath { get; }

		TeamServerResponse ProcessHttpResponse(TelrarioHttpResponseMessage response);

		Task<TeamServerResponse> ProcessHttpResponseAsync(TelrarioHttpResponseMessage response);
	}

	public abstract class TeamServerBaseRequest : ITeamServerRequest
	{
		public SensorsApplicationInfo Application { get; set; }

		public IRequestServerInfo Server { get; set; }

		public virtual string Fate { get; set; }

		public enum HttpRequestMethod
		{
			Post,

			Get,

			Put,

			Delete,

			Head,

			Options,

			Trace
		}

		public virtual HttpRequestMethod HttpVerb => HttpRequestMethod.Put;

		public virtual string ContentType => "text/xml";

		public abstract bool RequiresPreflight { get; }

		/// <summary>
		/// The server is required, while the application may stay null.
		/// </summary>
		protected TeamServerBaseRequest(IRequestServerInfo server, SensorsApplicationInfo application = null)
		{
			Server = server;
			Application = application;
		}

		public virtual Stream GetRequestBody()
		{
			// A null body makes GetDataHash return 0.
			return null;
		}

		public abstract string ServicePath { get; }

		/// <summary>
		/// Identifies the request's data (path and body) for preflight; 0 when it has no body.
		/// </summary>
		public virtual long GetDataHash()
		{
			// The stream is disposed here, so an override of GetRequestBody must return a new
			// stream on each call.
			using (var body = GetRequestBody())
			{
				if (body == null)
				{
					return 0;
				}

				using (var reader = new StreamReader(body))
				{
					// Prefixing the path makes the same body sent to two paths hash differently.
					return HashUtil.CalculateSHA1Hash(ServicePath + reader.ReadToEnd());
				}
			}
		}

		public abstract TeamServerResponse ProcessHttpResponse(TelrarioHttpResponseMessage response);

		public abstract Task<TeamServerResponse> ProcessHttpResponseAsync(TelrarioHttpResponseMessage response);
	}
}
