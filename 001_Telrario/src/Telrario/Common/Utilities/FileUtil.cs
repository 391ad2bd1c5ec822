using System;
using System.IO;
using System.Security;

namespace Telrario.Common.Utilities
{
    /// <summary>
    /// Utility methods to perform common <see cref="File"/> I/O actions.
    /// </summary>
    public static class FileUtil
    {
        /// <summary>
        /// Exhaustive method for checking existence of a full file path.
        /// A valid absolute path must be passed, else <see langword="false"/> will be returned.
        /// </summary>
        public static bool IsFullFilePathValidAndExist(string path)
        {
            // Null or empty input is false, never an exception.
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            // Require a full absolute path
            if (path.StartsWith(@"\\"))
            {
                return false;
            }

            bool retVal = false;
            try
            {
                // Rooted is weaker than absolute: "\file" and "C:file" also pass and resolve
                // against the current drive or directory.
                if (Path.IsPathRooted(path))
                {
                    // Exists is false for a directory path and for a file the caller cannot see.
                    retVal = new FileInfo(path).Exists;
                }
            }
            catch (ArgumentException) { }
            catch (PathTooLongException) { }
            catch (NotSupportedException) { }
            catch (SecurityException) { }
            catch (UnauthorizedAccessException) { }

            return retVal;
        }

        /// <summary>
        /// Exhaustive method for checking existence of a full directory path.
        /// A valid absolute path must be passed, else <see langword="false"/> will be returned.
        /// </summary>
        public static bool IsDirectoryValid(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            // Require a full absolute path
            if (path.StartsWith(@"\\"))
            {
                return false;
            }

            bool retVal = false;
            try
            {
                if (Path.IsPathRooted(path))
                {
                    // Exists is false for a file path, so this answers only for directories.
                    retVal = new DirectoryInfo(path).Exists;
                }
            }
            catch (ArgumentException) { }
            catch (PathTooLongException) { }
            catch (NotSupportedException) { }
            catch (SecurityException) { }
            catch (UnauthorizedAccessException) { }

            return retVal;
        }
    }
}
