/*
 * Forwards file existence checks to File.Exists behind the ITrayFileWrap interface.
 */
using System.IO;

namespace Telrario.RemoteServices.Wrappers
{
    public class TrayFileWrap : ITrayFileWrap
    {
        public bool Exists(string filePath)
        {
            return File.Exists(filePath);
        }
    }
}
