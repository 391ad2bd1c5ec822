/*
 * Holds the per-assembly data that AssemblyDefinition consumes: identity, manifest, version, the
 * modules it was loaded from, and its total and used class counts. The array properties default to
 * empty arrays, so iterating them needs no null check.
 */
using System;

namespace Telrario.Common.TeamServerMessages.AppUpdate
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class AssemblyUpdateAssembly
    {
        public ulong Id { get; set; }
        public string Name { get; set; }
        public string AppDomainName { get; set; }
        public string Manifest { get; set; }
        public string Version { get; set; }

        public AssemblyUpdateAssemblyModule[] Modules { get; set; } = Array.Empty<AssemblyUpdateAssemblyModule>();

        public int TotalClasses { get; set; }
        public string[] UsedClasses { get; set; } = Array.Empty<string>();
    }

    // ReSharper disable once ClassNeverInstantiated.Global
    public class AssemblyUpdateAssemblyModule
    {
        public ulong Id { get; set; }
        public string Path { get; set; }
    }
}
