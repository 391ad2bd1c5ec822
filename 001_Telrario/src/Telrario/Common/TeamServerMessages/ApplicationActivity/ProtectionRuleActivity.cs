/*
 * Activity for one protection rule, split by outcome into ineffective, blocked, exploited,
 * suspicious and blocked-at-perimeter event groups, each a RuleEventsDTM, plus a start time.
 */
using System;
using System.Runtime.Serialization;

namespace Telrario.Common.TeamServerMessages.ApplicationActivity
{
    [DataContract]
    public class ProtectionRuleActivity
    {
        [DataMember(Name = "ineffective")]
        public RuleEventsDTM Ineffective { get; set; }

        [DataMember(Name = "blocked")]
        public RuleEventsDTM Blocked { get; set; }

        [DataMember(Name = "exploited")]
        public RuleEventsDTM Exploited { get; set; }

        [DataMember(Name = "suspicious")]
        public RuleEventsDTM Suspicious { get; set; }

        [DataMember(Name = "blockedAtPerimeter")]
        public RuleEventsDTM BlockedAtPerimeter { get; set; }

        [DataMember(Name = "startTime")]
        public DateTime StartTime { get; set; }
    }
}
