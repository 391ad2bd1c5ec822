using System.Net;
using System.Threading.Tasks;
using Telrario.Common.Configurations;
using Telrario.TeamServer.Interfaces;
using Telrario.TeamServer.Utilities;

namespace Telrario.TeamServer.Requests
{
	/// <summary>
	/// Registers an application with the team server before its first finding is sent; the reply
	/// (an AppCreateResponse) is read by the AppCreateResponseProcessor.
	/// </summary>
	public class AppCreateRequest : JsonTeamServerBaseRequest<SensorsApplicationInfo>
	{
		public override string ServicePath => "/Telrario/api/ng/applications/";

		public override bool RequiresPreflight => false;

		public AppCreateRequest(IRequestServerInfo server, SensorsApplicationInfo application, IConfiguration configuration) : base(server, application)
		{
		}

		public override SensorsApplicationInfo GetRequestModel() => Application;

		public override TeamServerResponse ProcessHttpResponse(TelrarioHttpResponseMessage response) => ProcessHttpResponseAsync(response).GetAwaiter().GetResult();

		public override async Task<TeamServerResponse> ProcessHttpResponseAsync(TelrarioHttpResponseMessage response)
		{
			var telrarioResponse = new TeamServerResponse(response.StatusCode, response.ReasonPhrase, response.RequestUri);
			switch (response.StatusCode)
			{
				case HttpStatusCode.OK:
					telrarioResponse.Status = ResponseStatus.Success;
					telrarioResponse.ResponseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
					break;

				// The application was archived on the team server.
				case HttpStatusCode.Conflict:
					telrarioResponse.Status = ResponseStatus.AppArchived;
					break;
			}

			if (HttpResponseHelper.IsAuthenticationError(response.StatusCode))
				telrarioResponse.Status = ResponseStatus.AuthenticationError;

			return telrarioResponse;
		}
	}
}
