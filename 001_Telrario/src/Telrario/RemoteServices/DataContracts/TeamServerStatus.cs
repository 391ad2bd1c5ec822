/*
 * Connection state, which reads as Unknown at zero when no value has been set.
 */
namespace Telrario.RemoteServices.DataContracts
{
	public enum TeamServerStatus
	{
		Unknown,
		Connected,
		Disconnected
	}
}
