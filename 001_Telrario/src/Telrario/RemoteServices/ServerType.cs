/*
 * Two server kinds, with IIS_Full as zero; ICommClient.GetApplications uses this to select which
 * kind to query.
 */
namespace Telrario.RemoteServices
{
	public enum ServerType
	{
		IIS_Full,
		IIS_Express
	}
}
