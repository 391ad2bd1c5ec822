/*
 * Top-level activity payload pairing protect and inventory activity. Protect serializes under the
 * key "defend".
 */
using System.Runtime.Serialization;

namespace Telrario.Common.TeamServerMessages.ApplicationActivity
{
    [DataContract]
    public class AppActivityRequestJson
    {
        [DataMember(Name = "defend")]
        public ProtectActivity Protect { get; set; }

        [DataMember(Name = "inventory")]
        public InventoryActivity Inventory { get; set; }

        /// <summary>
        /// Counts milliseconds, not a timestamp.
        /// </summary>
        [DataMember(Name = "lastUpdate")]
        public long MillisecondsSinceLastUpdate { get; set; }
    }
}
