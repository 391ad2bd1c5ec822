/*
 * Seven error kinds, three of them HTTP cases, with None as zero.
 */
namespace Telrario.RemoteServices.DataContracts.Messages
{
	public enum CoreErrorType
	{
		None,
		Generic,
		HTTP_Unauthorized,
		HTTP_Other,
		HTTP_Heartbeat,
		StartServiceFailure,
		AgentDisabled
	}
}
