/*
 * Instance wrapper over the static File, Directory and FileInfo APIs, so callers can depend on
 * IFileWrap instead of the file system itself. Most members pass their arguments straight through,
 * and exceptions from the framework reach the caller unchanged. GetFilename is the one member that
 * checks existence first, and Create returns its stream inside a FileStreamWrap.
 */
using System;
using System.IO;
using Telrario.Common.Utilities;

namespace Telrario.Common.Wrappers
{
    public class FileWrap : IFileWrap
    {
        public bool Exists(string filePath)
        {
            return File.Exists(filePath);
        }

        public Stream OpenRead(string filePath)
        {
            return File.OpenRead(filePath);
        }

        public Stream OpenWrite(string filePath)
        {
            // File.OpenWrite does not truncate, so writing fewer bytes than an existing file holds
            // leaves the old tail in place.
            return File.OpenWrite(filePath);
        }

        public void WriteAllText(string path, string contents)
        {
            File.WriteAllText(path, contents);
        }

        public string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        public void Delete(string path)
        {
            File.Delete(path);
        }

        public string[] GetFiles(string directory, string searchPattern)
        {
            return Directory.GetFiles(directory, searchPattern);
        }

        public string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.GetFiles(path, searchPattern, searchOption);
        }

        public string GetCurrentDirectory()
        {
            return Directory.GetCurrentDirectory();
        }

        public string[] GetDirectories(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.GetDirectories(path, searchPattern, searchOption);
        }

        public bool IsDirectoryValid(string path)
        {
            // The check comes from FileUtil, not from the framework, so its rules are set by that
            // class.
            return FileUtil.IsDirectoryValid(path);
        }

        public DateTime GetFileCreationDate(string fileName)
        {
            return File.GetCreationTime(fileName);
        }

        public DateTime GetLastWriteTime(string fileName)
        {
            return File.GetLastWriteTime(fileName);
        }

        public string GetFilename(string filePath)
        {
            var file = new FileInfo(filePath);
            // A missing file gives an empty string instead of an exception, so callers must test
            // for empty; an existing "logs/a.txt" gives "a.txt".
            if (file.Exists)
            {
                return file.Name;
            }
            return string.Empty;
        }

        public long GetSize(string filePath)
        {
            var file = new FileInfo(filePath);
            // Unlike GetFilename there is no existence check: FileInfo.Length throws
            // FileNotFoundException for a missing file.
            return file.Length;
        }

        public IFileStreamWrap Create(string path)
        {
            // File.Create makes the file or truncates an existing one, and the open stream is
            // handed to FileStreamWrap without being closed here.
            return new FileStreamWrap(File.Create(path));
        }
    }
}
