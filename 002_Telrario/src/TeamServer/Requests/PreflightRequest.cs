using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Telrario.TeamServer.Utilities;

namespace Telrario.TeamServer.Requests
{
	/// <summary>
	/// Asks the team server which of a batch of queued requests it wants. The body is the batch's
	/// data hashes in order; the reply body names the wanted ones by their index in the batch.
	/// </summary>
	public class PreflightRequest : JsonTeamServerBaseRequest<List<long>>
	{
		private readonly List<long> _hashes;

		public override string ServicePath => "/Telrario/api/ng/preflight";

		public override bool RequiresPreflight => false;

		public PreflightRequest(List<TeamServerBaseRequest> requests) : base(requests.FirstOrDefault()?.Server)
		{
			_hashes = requests.Select(r => r.GetDataHash()).ToList();
		}

		public override List<long> GetRequestModel() => _hashes;

		public override TeamServerResponse ProcessHttpResponse(TelrarioHttpResponseMessage response) => ProcessHttpResponseAsync(response).GetAwaiter().GetResult();

		public override async Task<TeamServerResponse> ProcessHttpResponseAsync(TelrarioHttpResponseMessage response)
		{
			var telrarioResponse = new TeamServerResponse(response.StatusCode, response.ReasonPhrase, response.RequestUri);
			if (response.StatusCode == HttpStatusCode.OK)
			{
				telrarioResponse.Status = ResponseStatus.Success;
				telrarioResponse.ResponseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
			}

			if (HttpResponseHelper.IsAuthenticationError(response.StatusCode))
				telrarioResponse.Status = ResponseStatus.AuthenticationError;

			return telrarioResponse;
		}
	}
}
