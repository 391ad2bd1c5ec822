namespace Telrario.Common.Telemetry.Data.Counters.Snapshots
{
    /// <summary>
    /// The bytes of virtual memory the GC has reserved for this process.
    /// </summary>
    public class GcReservedBytesCounter : GcMemoryCounter
    {
        public GcReservedBytesCounter() : base("# Total reserved Bytes")
        {
        }

        public override string Name => "Service.Gc.Reserved.Bytes";
    }
}
