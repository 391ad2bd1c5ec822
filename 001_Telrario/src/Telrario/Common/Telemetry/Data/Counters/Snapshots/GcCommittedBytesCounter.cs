namespace Telrario.Common.Telemetry.Data.Counters.Snapshots
{
    /// <summary>
    /// The bytes of virtual memory the GC has committed for this process.
    /// </summary>
    public class GcCommittedBytesCounter : GcMemoryCounter
    {
        public GcCommittedBytesCounter() : base("# Total committed Bytes")
        {
        }

        public override string Name => "Service.Gc.Committed.Bytes";
    }
}
