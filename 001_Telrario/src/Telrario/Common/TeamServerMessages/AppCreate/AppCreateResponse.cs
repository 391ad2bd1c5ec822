using System.Collections.Generic;
using System.Runtime.Serialization;
using Telrario.Common.TeamServerMessages.ServerStartup;

namespace Telrario.Common.TeamServerMessages.AppCreate
{
    /// <summary>
    /// The team server's answer to an application creation message.
    /// </summary>
    [DataContract]
    public class AppCreateResponse
    {
        [DataMember(Name = "success")]
        public bool Success { get; set; }

        [DataMember(Name = "settings")]
        public AppCreationSettings Settings { get; set; }

        [DataMember(Name = "reactions")]
        public IList<Reaction> Reactions { get; set; }
    }

    [DataContract]
    public class AppCreationSettings
    {
        [DataMember(Name = "assess")]
        public AppAssessSettings Assess { get; set; }
    }

    [DataContract]
    public class AppAssessSettings
    {
        [DataMember(Name = "endorsedSessionId")]
        public string EndorsedSessionId { get; set; }
    }

    /// <summary>
    /// A message the team server wants logged at Level, with an Operation for the agent to apply.
    /// </summary>
    [DataContract]
    public class Reaction
    {
        [DataMember(Name = "level")]
        public TeamServerLogLevel Level { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "operation")]
        public Operation Operation { get; set; }
    }

    /// <summary>
    /// NONE asks for nothing beyond logging the reaction; DISABLE stops analysis of the application.
    /// </summary>
    public enum Operation
    {
        NONE,
        DISABLE
    }
}
