/*
 * Protect part of an activity report: the per-attacker activity entries and a Sent timestamp.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telrario.Common.TeamServerMessages.ApplicationActivity
{
    [DataContract]
    public class ProtectActivity
    {
        [DataMember(Name = "attackers")]
        public List<AttackerActivity> Attackers { get; set; }
        
        [DataMember(Name = "sent")]
        public DateTime Sent { get; set; }
    }
}
