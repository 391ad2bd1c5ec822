/*
 * Twelve app pool states with None as zero; the attached variants are distinct from plain
 * Denylisted and BlockedByAllowlist.
 */
namespace Telrario.RemoteServices.DataContracts
{
	public enum AppPoolStatus
	{
		None,
		ProfilerAttached,
		AttachedAndDenylisted,
		AttachedAndBlockedByAllowlist,
		Shutdown,
		Error,
		Denylisted,
		BlockedByAllowlist,
		NotAnalyzedDueToClr2,
		NotAnalyzedNoManaged,
		NotAnalyzedOutOfSupport,
		NotSupported
	}
}
