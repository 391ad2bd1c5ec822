/*
 * Checks whether IIS Express is present by building expected file paths from special folders and
 * testing that they exist. Folder lookups go through the environment wrapper and existence checks
 * through the file wrapper, and no state is kept beyond those two, so calls may come in any order.
 */
using Telrario.RemoteServices.Wrappers;
using System;
using System.IO;

namespace Telrario.RemoteServices
{
    public class IISExpressDetector : IIISExpressDetector
    {
        private readonly ITrayFileWrap _fileWrap;
        private readonly ITrayEnvironmentWrap _environmentWrap;

        /// <summary>
        /// Constructor
        /// </summary>
        public IISExpressDetector(ITrayFileWrap fileWrap, ITrayEnvironmentWrap environmentWrap)
        {
            _fileWrap = fileWrap;
            _environmentWrap = environmentWrap;
        }

        public bool IsIISExpressInstalled()
        {
            var iisExpressExeFilePath = GetIISExpressExeFilePath();
            return _fileWrap.Exists(iisExpressExeFilePath);
        }

        public bool DoesUserIISExpressConfigFileExist()
        {
            // Looks for the per-user applicationhost.config under the Personal folder.
            var iisExpressUserConfig = Path.Combine(_environmentWrap.GetFolderPath(Environment.SpecialFolder.Personal), @"IISExpress\config\applicationhost.config");
            return _fileWrap.Exists(iisExpressUserConfig);
        }

        /// <summary>
        /// Assumes the default installation directory.
        /// </summary>
        private string GetIISExpressExeFilePath()
        {
            // The OS bitness is read directly from Environment, not through the wrapper. On a
            // 64-bit OS the exe is expected under Program Files (x86), otherwise under Program
            // Files.
            var programFilesFolderPath = (Environment.Is64BitOperatingSystem)
                    ? _environmentWrap.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)
                    : _environmentWrap.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            return Path.Combine(programFilesFolderPath, @"IIS Express\iisexpress.exe");
        }
    }
}
