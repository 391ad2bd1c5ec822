using System;
using Telrario.AgentServices.Model;

namespace Telrario.AgentServices
{
    public interface IPlatformDetector
    {
        /// <summary>
        /// Throws PlatformNotSupportedException for an operating system or IIS the agent does not
        /// support.
        /// </summary>
        Platform Detect(OperatingSystem os);
    }
}
