namespace Telrario.Common.Wrappers
{
	/// <summary>
	/// The four file version parts, in order major, minor, build, private.
	/// </summary>
	public interface IFileVersionInfoWrap
	{
		int FileMajorPart { get; }

		int FileMinorPart { get; }

		int FileBuildPart { get; }

		int FilePrivatePart { get; }
	}
}
