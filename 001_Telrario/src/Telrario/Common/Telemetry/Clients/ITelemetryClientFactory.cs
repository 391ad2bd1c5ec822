namespace Telrario.Common.Telemetry.Clients
{
    public interface ITelemetryClientFactory
    {
        /// <summary>
        /// Creates a client for the telemetry endpoint.
        /// </summary>
        ITelemetryClient Create();
    }
}
