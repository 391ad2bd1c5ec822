/*
 * Builds a JSON request, sent without preflight, that reports server activity, and interprets the
 * reply. The constructor stamps the activity model with the time since the server's last recorded
 * update. A 200 reply resets that timestamp on the shared server info, so the next report measures
 * from this success. An authentication error takes precedence over every status code, and 204 or
 * 304 count as success without reading a body.
 */
using Telrario.Common.Exceptions;
using Telrario.Common.Logs;
using Telrario.Common.Serialization;
using Telrario.Common.TeamServerMessages.ServerActivity;
using Telrario.TeamServer.Interfaces;
using Telrario.TeamServer.Utilities;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Telrario.TeamServer.Requests
{
	/// <summary>
	/// Http request that should be sent to TS to report on server
	/// activity.
	/// </summary>
	public class ServerActivityRequest : JsonTeamServerBaseRequest<ServerActivityDTM>
	{
		private readonly ServerActivityDTM _serverActivity;

		/// <inheritdoc/>
		public override string ServicePath => "/Telrario/api/ng/activity/server";

		/// <inheritdoc/>
		public override bool RequiresPreflight => false;

		public ServerActivityRequest(IRequestServerInfo server, ServerActivityDTM serverActivity) : base(server)
		{
			_serverActivity = serverActivity;
			// This writes into the caller's model object. Example: a last update at 10:00:00.000
			// and a current time of 10:00:02.7509 give 2750, because the cast drops the fractional
			// milliseconds.
			_serverActivity.MillisecondsSinceLastUpdate = (long)(DateTime.Now - server.ServerActivityLastUpdate).TotalMilliseconds;
		}

		/// <inheritdoc/>
		public override ServerActivityDTM GetRequestModel() => _serverActivity;

		/// <inheritdoc/>
		public override async Task<TeamServerResponse> ProcessHttpResponseAsync(TelrarioHttpResponseMessage response)
		{
			var telrarioResponse = new TeamServerResponse(response.StatusCode, response.ReasonPhrase, response.RequestUri);
			if (HttpResponseHelper.IsAuthenticationError(response.StatusCode))
			{
				telrarioResponse.Status = ResponseStatus.AuthenticationError;
			}
			else
			{
				switch (response.StatusCode)
				{
					case HttpStatusCode.OK:
						telrarioResponse.Status = ResponseStatus.Success;
						// Only a 200 moves the timestamp forward. On 204 or 304 it stays put, so
						// the next elapsed value keeps growing.
						Server.ServerActivityLastUpdate = DateTime.Now;
						telrarioResponse.ResponseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
						break;

					case HttpStatusCode.NoContent:
					case HttpStatusCode.NotModified:
						telrarioResponse.Status = ResponseStatus.Success;
						break;

					// Any other non-authentication code, including 408, is reported as a plain
					// failure rather than a retry.
					default:
						telrarioResponse.Status = ResponseStatus.Failure;
						break;
				}
			}

			return telrarioResponse;
		}

		/// <inheritdoc/>
		public override TeamServerResponse ProcessHttpResponse(TelrarioHttpResponseMessage response) => ProcessHttpResponseAsync(response).GetAwaiter().GetResult();
	}
}
