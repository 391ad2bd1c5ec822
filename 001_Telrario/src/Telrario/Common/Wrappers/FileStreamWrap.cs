/*
 * Wraps a FileStream to expose only its SafeFileHandle and disposal.
 */
namespace Telrario.Common.Wrappers
{
    using Microsoft.Win32.SafeHandles;
    using System.IO;

    public class FileStreamWrap : IFileStreamWrap
    {
        private readonly FileStream _fileStream;

        public FileStreamWrap(FileStream fileStream) => _fileStream = fileStream;

        public SafeFileHandle SafeFileHandle => _fileStream.SafeFileHandle;

        /// <summary>
        /// Disposing the wrapper disposes the wrapped stream, closing its handle.
        /// </summary>
        public void Dispose() => _fileStream.Dispose();
    }
}
