/*
 * Holds the local named-pipe address of the remote service as one constant string.
 */
namespace Telrario.RemoteServices
{
	public static class RemoteConstants
	{
		public const string RemoteServerChannel = "net.pipe://localhost/TelrarioNetRemoteSvc/RemoteTray_108467";
	}
}
