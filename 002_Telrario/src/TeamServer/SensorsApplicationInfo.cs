/*
 * Holds one sensor application's identity and tag strings, fixed once through the constructor,
 * alongside activity timestamps, analysis status and session identifiers that can change later.
 * ShouldBeAnalyzed is worked out from Status on every read rather than stored.
 */
using System;
using Telrario.Common.SensorsMessages;

namespace Telrario.TeamServer
{
    /// <summary>
    /// As a record, equality compares every property value, including the mutable timestamps and
    /// status, so updating either instance can change whether two compare equal.
    /// </summary>
    public record SensorsApplicationInfo
    {
        public string AppName { get; init; }
        public string VirtualPath { get; init; }
        public string PhysicalPath { get; init; }
        public string Group { get; init; }
        public string AppCode { get; init; }
        public string AppTags { get; init; }
        public string LibraryTags { get; init; }
        public string FindingTags { get; init; }
        public string VersionTag { get; init; }
        public string Metadata { get; init; }
        /// <summary>
        /// The constructor leaves both timestamps unset, so they start at DateTime.MinValue until
        /// assigned.
        /// </summary>
        public DateTime AppActivityLastUpdate { get; set; }
        public DateTime AppActivityLastSent { get; set; }
        /// <summary>
        /// Starts at the enum's default value because the constructor does not set it.
        /// </summary>
        public ApplicationStatus Status { get; set; }
        public bool ShouldBeAnalyzed => Status == ApplicationStatus.ShouldBeAnalyzed;
        public string SessionId { get; set; }
        public string SessionMetadata { get; set; }
        /// <summary>
        /// The only session field the constructor does not take, so it stays null until assigned.
        /// </summary>
        public string EndorsedSessionId { get; set; }

        public SensorsApplicationInfo(
            string appName,
            string virtualPath,
            string physicalPath,
            string group,
            string appCode,
            string appTags,
            string libraryTags,
            string findingTags,
            string versionTag,
            string metadata,
            string sessionId,
            string sessionMetadata)
        {
            AppName = appName;
            VirtualPath = virtualPath;
            PhysicalPath = physicalPath;
            Group = group;
            AppCode = appCode;
            AppTags = appTags;
            LibraryTags = libraryTags;
            FindingTags = findingTags;
            VersionTag = versionTag;
            Metadata = metadata;
            SessionId = sessionId;
            SessionMetadata = sessionMetadata;
        }
    }
}
