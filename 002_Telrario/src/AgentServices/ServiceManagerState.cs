/*
 * Holds the service status and startup time shared across components.
 */
using System;

namespace Telrario.AgentServices
{
    public class ServiceManagerState
    {
        public ServiceManagerStatus Status { get; set; }

        public DateTimeOffset StartupTime { get; set; }
    }
}
