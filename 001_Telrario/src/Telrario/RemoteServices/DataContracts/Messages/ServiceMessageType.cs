/*
 * Six kinds of service message, with Unknown as zero and CloseTray last at 5.
 */
namespace Telrario.RemoteServices.DataContracts.Messages
{
	public enum ServiceMessageType
	{
		Unknown,
		TeamServerUpdate,
		CoreMessage,
		Error,
		CoreNotification,
		CloseTray
	}
}
