/*
 * Holds whether profiling is enabled for full IIS.
 */
using Telrario.Common.CustomTypes;

namespace Telrario.AgentServices.SensorEngine.SensorSetup
{
    public class SensorStatus
    {
        public bool ProfilingEnabledForFullIis { get; set; }
    }
}
