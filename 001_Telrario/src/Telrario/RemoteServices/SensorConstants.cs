/*
 * Two GUID identifiers held as braced strings, so each is written in one place only.
 */
namespace Telrario.RemoteServices
{
	public static class SensorConstants
	{
		public const string ProfilerGuid = "{EFEB8EE0-6D39-4347-A5FE-4D0C88BC5BC1}";

		public const string ClrInstrumentationEngineGuid = "{324F817A-7420-4E6D-B3C1-143FBED6D855}";
	}
}
