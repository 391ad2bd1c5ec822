/*
 * Data-contract form of one library, serialized under the camel-case names given in its DataMember
 * attributes. The copying constructor flattens an AssemblyDefinition into it, while the
 * parameterless one sets only File and Url, to empty strings.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Telrario.Common.TeamServerMessages.AppUpdate
{
    [DataContract]
    public class LibraryDTM
    {
        public LibraryDTM()
        {
            File = "";
            Url = "";
        }

        public LibraryDTM(
            AssemblyDefinition assembly)
        {
            // Keeps only the file name, so "C:\site\bin\Foo.dll" gives "Foo.dll".
            File = Path.GetFileName(assembly.FilePath);
            // Prepends the literal "file:/" to the unchanged path, giving
            // "file:/C:\site\bin\Foo.dll".
            Url = "file:/" + assembly.FilePath;
            Manifest = assembly.AssemblyFullName;
            Hash = assembly.FileHash;
            InternalDate = assembly.EpochCompileDate;
            // Both dates carry the same file last-write epoch value.
            ExternalDate = assembly.EpochFileLastModifiedDate;
            ClassCount = assembly.ClassCount;
            UsedClassCount = assembly.UsedClassCount;
            Version = assembly.Version;
        }

        [DataMember(Name = "classCount")]
        public int ClassCount { get; set; }

        [DataMember(Name = "externalDate")]
        public ulong ExternalDate { get; set; }

        [DataMember(Name = "file")]
        public string File { get; set; }

        [DataMember(Name = "hash")]
        public string Hash { get; set; }

        [DataMember(Name = "internalDate")]
        public ulong InternalDate { get; set; }

        [DataMember(Name = "manifest")]
        public string Manifest { get; set; }

        [DataMember(Name = "url")]
        public string Url { get; set; }

        [DataMember(Name = "usedClassCount")]
        public int UsedClassCount { get; set; }

        [DataMember(Name = "version")]
        public string Version { get; set; }

        /// <summary>
        /// Neither constructor sets Tags, so it stays null.
        /// </summary>
        [DataMember(Name = "tags")]
        public string Tags { get; set; }
    }
}
