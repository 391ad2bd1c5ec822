/*
 * Builds a record of one loaded assembly from profiler data. It copies the identity fields and
 * used class names, then picks a file on disk and stores that file's last write time and SHA-1
 * hash. The static factory returns null unless both a path and a hash were obtained. Used class
 * names live in a concurrent dictionary that serves as a set, so repeated names collapse and later
 * additions can run concurrently.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Telrario.Common.Utilities;

namespace Telrario.Common.TeamServerMessages.AppUpdate
{
    public class AssemblyDefinition
    {
        /// <summary>
        /// Keys are class names; values are always stored as false and only the keys are ever read.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> _usedClasses = new ConcurrentDictionary<string, bool>();

        private AssemblyDefinition(
            AssemblyUpdateAssembly asm,
            string appPhysPath)
        {
            AssemblyId = asm.Id;
            AssemblyName = asm.Name;
            AssemblyFullName = asm.Manifest;
            Version = asm.Version;
            ClassCount = asm.TotalClasses;

            var usedClasses = asm.UsedClasses;
            for (int i = 0; i < usedClasses.Length; i++)
            {
                var cls = usedClasses[i];
                // TryAdd skips names already present, so duplicates in the input count once.
                _usedClasses.TryAdd(cls, false);
            }

            // A null path leaves the dates at zero and FileHash null, which makes the factory
            // reject this instance.
            FilePath = CleanModulePath(asm.Modules, appPhysPath);
            if (FilePath != null)
            {
                SetFileProperties(FilePath);
            }
        }

        /// <summary>
        /// Strings start empty rather than null, while FilePath and FileHash stay null and the
        /// used-class set starts empty.
        /// </summary>
        public AssemblyDefinition()
        {
            AssemblyName = "";
            AssemblyFullName = "";
            Version = "";
        }

        public ulong AssemblyId { get; set; }
        public string AssemblyName { get; set; }
        public string AssemblyFullName { get; set; }
        public string Version { get; set; }

        public ulong EpochCompileDate { get; set; }
        public ulong EpochFileLastModifiedDate { get; set; }
        public string FileHash { get; set; }
        public int ClassCount { get; set; }
        /// <summary>
        /// Capped by ClassCount, so 12 recorded names against a ClassCount of 10 reports 10.
        /// </summary>
        public int UsedClassCount => Math.Min(ClassCount, _usedClasses.Count);
        public string FilePath { get; set; }

        public static AssemblyDefinition CreateFromProfilerAssemblyInfo(
            AssemblyUpdateAssembly asm,
            string appPhysPath)
        {
            var assemblyDefinition = new AssemblyDefinition(asm, appPhysPath);
            // A path whose hashing failed still yields null here.
            if (!string.IsNullOrEmpty(assemblyDefinition.FilePath)
                && !string.IsNullOrEmpty(assemblyDefinition.FileHash))
            {
                return assemblyDefinition;
            }

            return null;
        }

        private void SetFileProperties(string filePath)
        {
            var fileInfo = new FileInfo(filePath);
            if (!fileInfo.Exists)
            {
                return;
            }

            // Both dates come from the file's last write time.
            EpochCompileDate = (ulong)DateTimeUtil.ConvertToEpochTime(fileInfo.LastWriteTime);
            EpochFileLastModifiedDate = EpochCompileDate;
            FileHash = CalculateSHA1Hash(filePath);
        }

        public void AddUsedClasses(string[] classNames)
        {
            for (int i = 0; i < classNames.Length; i++)
            {
                var cls = classNames[i];
                _usedClasses.TryAdd(cls, false);
            }
        }

        private static string CleanModulePath(AssemblyUpdateAssemblyModule[] modules, string appPhysPath)
        {
            // Only the first module path that passes the check is used.
            var assemblyPath = modules.Select(x => x.Path).FirstOrDefault(FileUtil.IsFullFilePathValidAndExist);
            if (assemblyPath == null)
            {
                return null;
            }

            // For appPhysPath C:\site and module D:\tmp\App.dll this tries C:\site\bin\App.dll and
            // prefers it when it exists.
            var guessBinPath = Path.Combine(Path.Combine(appPhysPath, "bin"), Path.GetFileName(assemblyPath));
            return FileUtil.IsFullFilePathValidAndExist(guessBinPath) ? guessBinPath : assemblyPath;
        }

        private string CalculateSHA1Hash(string filePath)
        {
            try
            {
                using (var cryptoProvider = SHA1.Create())
                using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // Twenty hash bytes become 40 uppercase hex characters once the dashes are
                    // removed.
                    return BitConverter.ToString(cryptoProvider.ComputeHash(fileStream)).Replace("-", "");
                }
            }
            catch
            {
                // Any read or hashing error gives a null hash, so the factory returns null.
                return null;
            }
        }

        public List<string> GetUsedClassNames()
        {
            // Returns a snapshot copy of the names in no defined order.
            return _usedClasses.Select(i => i.Key).ToList();
        }
    }
}
