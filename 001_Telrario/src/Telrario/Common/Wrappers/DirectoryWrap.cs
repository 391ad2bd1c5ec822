/*
 * Puts Directory.GetParent and DirectoryInfo.FullName behind interfaces.
 */
namespace Telrario.Common.Wrappers
{
    using System.IO;

    public class DirectoryWrap : IDirectoryWrap
    {
        public IDirectoryInfoWrap GetParent(string path)
        {
            DirectoryInfo parent = Directory.GetParent(path);
            // GetParent gives null for a root such as C:\, and that null is passed on rather than
            // wrapped.
            return parent == null ? null : new DirectoryInfoWrap(parent);
        }
    }

    public class DirectoryInfoWrap : IDirectoryInfoWrap
    {
        private readonly DirectoryInfo _directoryInfo;

        public DirectoryInfoWrap(DirectoryInfo directoryInfo) => _directoryInfo = directoryInfo;

        public string FullName => _directoryInfo.FullName;
    }
}
