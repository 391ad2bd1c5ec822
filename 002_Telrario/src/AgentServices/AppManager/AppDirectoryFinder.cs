using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telrario.AgentServices.Model;
using Telrario.Common.Logs;
using Telrario.Common.Wrappers;
using NLog;

namespace Telrario.AgentServices.AppManager
{
    public class AppDirectoryFinder
    {
        private static readonly ILogger Logger = NLogManager.CreateLogger("AppDirectoryFinder");
        private readonly IFileWrap _fileWrap;

        public AppDirectoryFinder(IFileWrap fileWrap)
        {
            _fileWrap = fileWrap;
        }

        /// <summary>
        /// Yields the root first, then every descendant folder that is not a build-output folder
        /// and does not belong to a nested application. The enumeration is lazy, so nothing runs
        /// until the caller iterates.
        /// </summary>
        public IEnumerable<string> FindDirectoriesForApplication(string physicalPath, List<ApplicationDefinition> applications)
        {
            var subAppDirectories = GetSubAppDirectories(physicalPath, applications);

            yield return physicalPath;

            foreach (var subDirectory in _fileWrap.GetDirectories(physicalPath, "*", SearchOption.AllDirectories))
            {
                if (ShouldDirectoryBeIncluded(physicalPath, subDirectory, subAppDirectories))
                {
                    yield return subDirectory;
                }
            }
        }

        /// <summary>
        /// Collects the paths of other applications whose path begins with this one, treating them
        /// as nested. The match is a plain prefix test, so "C:\site" also matches "C:\site2".
        /// </summary>
        private static IReadOnlyCollection<string> GetSubAppDirectories(string physicalPath, List<ApplicationDefinition> applications)
        {
            var subAppDirectories = new List<string>();

            foreach (var app in applications)
            {
                if (app.PhysicalPath == physicalPath
                    || !app.PhysicalPath.StartsWith(physicalPath))
                {
                    continue;
                }

                var candidateDirectory = app.PhysicalPath;

                // The trailing separator is trimmed so that the nested root itself also matches
                // the prefix test, e.g. "C:\a\sub\" becomes "C:\a\sub", which excludes both
                // "C:\a\sub" and "C:\a\sub\x" but not the sibling "C:\a\sub2".
                if (candidateDirectory.EndsWith("\\"))
                {
                    candidateDirectory = candidateDirectory.Remove(candidateDirectory.Length - 1);
                }

                subAppDirectories.Add(candidateDirectory);
            }

            return subAppDirectories;
        }

        private static bool ShouldDirectoryBeIncluded(string physicalPath, string candidateDirectory, IEnumerable<string> subAppDirectories)
        {
            // Only the part below the application root is tested, so a root such as
            // "C:\binaries\app" keeps its folders. This is a substring test, so folders such as
            // "\binaries" or "\objects" under the root are excluded too.
            var relativeDirectory = candidateDirectory.Substring(physicalPath.TrimEnd('\\').Length);
            return !relativeDirectory.Contains("\\bin")
                && !relativeDirectory.Contains("\\obj")
                && !IsDirectoryUnderSubApplication(candidateDirectory, subAppDirectories);
        }

        private static bool IsDirectoryUnderSubApplication(string candidateDirectory, IEnumerable<string> subAppDirectories)
        {
            return subAppDirectories.Any(subAppDirectory => (candidateDirectory + "\\").StartsWith(subAppDirectory + "\\"));
        }
    }
}
