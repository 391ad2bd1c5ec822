/*
 * Identifies an attack source by its IP and X-Forwarded-For values, with value equality so that
 * equal pairs act as the same dictionary or set key.
 */
using System.Runtime.Serialization;

namespace Telrario.Common.TeamServerMessages.ApplicationActivity
{
    [DataContract]
    public class AttackerSource
    {
        [DataMember(Name = "ip")]
        public string IP { get; set; }
        
        [DataMember(Name = "xForwardedFor")]
        public string XForwardedFor { get; set; }

        protected bool Equals(AttackerSource other)
        {
            return IP == other.IP && XForwardedFor == other.XForwardedFor;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires an exact type match, so a derived instance never equals a base one.
            if (obj.GetType() != GetType()) return false;
            return Equals((AttackerSource)obj);
        }

        public override int GetHashCode()
        {
            // Null strings hash as 0, and multiplying by 397 before the XOR makes swapped values
            // usually hash differently.
            return ((IP != null ? IP.GetHashCode() : 0) * 397) ^ (XForwardedFor != null ? XForwardedFor.GetHashCode() : 0);
        }
    }
}
