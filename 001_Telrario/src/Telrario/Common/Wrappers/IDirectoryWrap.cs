/*
 * Declares a parent directory lookup whose result exposes only its full path.
 */
namespace Telrario.Common.Wrappers
{
    public interface IDirectoryWrap
    {
        IDirectoryInfoWrap GetParent(string path);
    }

    public interface IDirectoryInfoWrap
    {
        string FullName { get; }
    }
}
