/*
 * Two application states, with NotLoaded as the zero default and Analyzing as 1.
 */
namespace QuanoBex.Model
{
	public enum TelrarioApplicationStatus
	{
		NotLoaded,
		Analyzing
	}
}
