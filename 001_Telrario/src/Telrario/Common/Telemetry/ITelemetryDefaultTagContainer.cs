using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Telrario.Common.Telemetry
{
    /// <summary>
    /// Tags sent with every telemetry payload, and the anonymous machine id sent as its instance.
    /// </summary>
    public interface ITelemetryDefaultTagContainer
    {
        Task<IReadOnlyDictionary<string, string>> GetDefaultTags(CancellationToken cancellationToken = default);

        Task<string> GetMachineId(CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Adds tags to the default tags; a key may not repeat one already present.
    /// </summary>
    public interface ITelemetryDefaultTagGenerator
    {
        Task<IReadOnlyDictionary<string, string>> CreateTags(CancellationToken cancellationToken = default);
    }
}
