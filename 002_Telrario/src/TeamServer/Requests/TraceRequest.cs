using Telrario.TeamServer.Interfaces;

namespace Telrario.TeamServer.Requests
{
	/// <summary>
	/// A finding (trace) reported for an application under a rule.
	/// </summary>
	public abstract class TraceRequest : TeamServerBaseRequest
	{
		public abstract string RuleId { get; }

		protected TraceRequest(IRequestServerInfo server, SensorsApplicationInfo application) : base(server, application)
		{
		}
	}
}
