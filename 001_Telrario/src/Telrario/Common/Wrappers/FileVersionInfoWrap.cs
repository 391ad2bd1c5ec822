/*
 * Exposes the four file version parts of a FileVersionInfo.
 */
namespace Telrario.Common.Wrappers
{
    using System.Diagnostics;

    public class FileVersionInfoWrap : IFileVersionInfoWrap
    {
        private readonly FileVersionInfo _fileVersionInfo;

        public FileVersionInfoWrap(FileVersionInfo fileVersionInfo) => _fileVersionInfo = fileVersionInfo;

        /// <summary>
        /// A null FileVersionInfo is accepted; each part then reads as 0, so a missing version
        /// reads as 0.0.0.0.
        /// </summary>
        public int FileMajorPart => _fileVersionInfo?.FileMajorPart ?? 0;

        public int FileMinorPart => _fileVersionInfo?.FileMinorPart ?? 0;

        public int FileBuildPart => _fileVersionInfo?.FileBuildPart ?? 0;

        public int FilePrivatePart => _fileVersionInfo?.FilePrivatePart ?? 0;
    }
}
