/*
 * Finds files matching a search pattern in one directory, in a list of directories or in a whole
 * tree, and resolves the on-disk letter case of paths.
 */
namespace Telrario.Common.Wrappers
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    public interface IFileRepository
    {
        IEnumerable<string> GetFilesInDirectoryTree(string root, string searchPattern);

        IEnumerable<string> GetFilesInDirectories(List<string> directories, string searchPattern);

        IEnumerable<string> GetFilesInDirectory(string directory, string searchPattern);

        string GetFullNameWithCorrectCase(string filePath);

        /// <summary>
        /// Try pattern: NotNullWhen(true) promises that exactPath is non-null only when the method
        /// returns true.
        /// </summary>
        bool TryGetExactPath(string path, [NotNullWhen(true)] out string exactPath);
    }
}
