/*
 * Sends supplemental server properties as JSON and maps the reply to a status. Only 204 counts as
 * success. Any other code, including 200, keeps the response's default status, unless it is an
 * authentication error, which the final check applies on top. The async path wraps the synchronous
 * result, since no body is read.
 */
using Telrario.Common.Logs;
using Telrario.Common.TeamServerMessages.ServerSupplementalData;
using Telrario.TeamServer.Interfaces;
using Telrario.TeamServer.Utilities;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Telrario.TeamServer.Requests
{
	/// <summary>
	/// Http request that should be sent to TS to report updated 
	/// server properties.
	/// </summary>
	public class ServerUpdateRequest : JsonTeamServerBaseRequest<ServerSupplementalData>
	{
		private readonly ServerSupplementalData _supplementalData;

		/// <inheritdoc/>
		public override string ServicePath => "/Telrario/s/server/";

		/// <inheritdoc/>
		public override bool RequiresPreflight => false;

		public ServerUpdateRequest(IRequestServerInfo server, ServerSupplementalData supplementalData) : base(server)
		{
			_supplementalData = supplementalData;
		}

		/// <inheritdoc/>
		public override ServerSupplementalData GetRequestModel() => _supplementalData;

		/// <inheritdoc/>
		public override TeamServerResponse ProcessHttpResponse(TelrarioHttpResponseMessage response)
		{
			var telrarioResponse = new TeamServerResponse(response.StatusCode, response.ReasonPhrase, response.RequestUri);
			// The switch has a single case, so 204 is the only code that marks success.
			switch (response.StatusCode)
			{
				case HttpStatusCode.NoContent:
					telrarioResponse.Status = ResponseStatus.Success;
					break;
			}

			if (HttpResponseHelper.IsAuthenticationError(response.StatusCode))
				telrarioResponse.Status = ResponseStatus.AuthenticationError;

			return telrarioResponse;
		}

		/// <inheritdoc/>
		public override async Task<TeamServerResponse> ProcessHttpResponseAsync(TelrarioHttpResponseMessage response)
		{
			// Task.FromResult is already complete, so the await adds no real asynchrony.
			return await Task.FromResult(ProcessHttpResponse(response));
		}
	}
}
