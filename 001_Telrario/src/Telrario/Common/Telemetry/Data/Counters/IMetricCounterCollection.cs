using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Telrario.Common.Telemetry.Data.Counters
{
    public interface IMetricCounterCollection
    {
        /// <summary>
        /// Reads every registered counter; keys are the counter name with ".Current" or ".Maximum".
        /// Counters without a value are left out.
        /// </summary>
        Task<IReadOnlyDictionary<string, decimal>> GetCounters(CancellationToken cancellationToken = default);
    }
}
