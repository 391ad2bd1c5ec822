/*
 * Notification severity, with None at zero and then Info, Warning and Error as 1 to 3.
 */
namespace Telrario.RemoteServices.DataContracts.Messages
{
	public enum NotificationType
	{
		None,
		Info,
		Warning,
		Error
	}
}
