/*
 * Event data carrying a single processed finding message, set once at construction and read by
 * event handlers.
 */
using System;
using Telrario.Common.TeamServerMessages.Finding;

namespace Telrario.AgentServices.SensorEngine.ProfilerSensor.ProfilerEventArgs
{
    public class FindingMessageProcessedEventArgs : EventArgs
    {
        public FindingDTM Finding { get; private set; }

        public FindingMessageProcessedEventArgs(FindingDTM finding)
        {
            Finding = finding;
        }
    }
}
