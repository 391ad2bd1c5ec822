/*
 * File and directory operations behind one interface: existence checks, pattern-based listing,
 * timestamps, whole-file text reads and writes, streams, size, creation and deletion.
 */
namespace Telrario.Common.Wrappers
{
    using System;
    using System.IO;

    public interface IFileWrap
    {
        bool Exists(string filePath);

        string GetCurrentDirectory();

        string[] GetFiles(string directory, string searchPattern);

        /// <summary>
        /// This overload adds a SearchOption, which chooses between the top directory only and the
        /// full subtree.
        /// </summary>
        string[] GetFiles(string path, string searchPattern, SearchOption searchOption);

        string[] GetDirectories(string path, string searchPattern, SearchOption searchOption);

        string GetFilename(string filePath);

        void WriteAllText(string path, string contents);

        DateTime GetFileCreationDate(string fileName);

        DateTime GetLastWriteTime(string fileName);

        string ReadAllText(string path);

        bool DirectoryExists(string path);

        void CreateDirectory(string path);

        bool IsDirectoryValid(string path);

        void Delete(string path);

        /// <summary>
        /// Get's a readable stream which supports seeking
        /// </summary>
        Stream OpenRead(string filePath);

        /// <summary>
        /// Unlike OpenRead, this member promises no seeking support for the returned stream.
        /// </summary>
        Stream OpenWrite(string filePath);

        long GetSize(string filePath);

        /// <summary>
        /// Returns a disposable IFileStreamWrap, so the caller holds the handle and must dispose
        /// it.
        /// </summary>
        IFileStreamWrap Create(string path);
    }
}
