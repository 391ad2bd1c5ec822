using System.IO;
using System.Text;
using Telrario.Common.Serialization;
using Telrario.TeamServer.Interfaces;

namespace Telrario.TeamServer.Requests
{
	/// <summary>
	/// A request whose body is its model serialized as JSON.
	/// </summary>
	public abstract class JsonTeamServerBaseRequest<T> : TeamServerBaseRequest
	{
		public override string ContentType => "application/json";

		protected JsonTeamServerBaseRequest(IRequestServerInfo server, SensorsApplicationInfo application = null) : base(server, application)
		{
		}

		public abstract T GetRequestModel();

		public override Stream GetRequestBody()
		{
			// UTF-8 without a byte order mark.
			return new MemoryStream(Encoding.UTF8.GetBytes(JsonUtil.SerializeObject(GetRequestModel())));
		}
	}
}
