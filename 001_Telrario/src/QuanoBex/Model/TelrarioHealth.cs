/*
 * Five health levels; an unset value reads as Unknown, and Error is 4.
 */
namespace QuanoBex.Model
{
	public enum TelrarioHealth
	{
		Unknown,
		Healthy,
		NoApplicationsAnalyzed,
		NotRunning,
		Error
	}
}
