/*
 * Narrow file abstraction with a single existence check by path.
 */
namespace Telrario.RemoteServices.Wrappers
{
    public interface ITrayFileWrap
    {
        bool Exists(string filePath);
    }
}
