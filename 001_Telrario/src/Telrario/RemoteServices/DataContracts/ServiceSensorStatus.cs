namespace Telrario.RemoteServices.DataContracts
{
    // track status of .net sensors, used by tray only
    public enum ServiceSensorStatus
    {
        /// <summary>
        /// Reported by the service to the tray.
        /// </summary>
        Stopped,
        Running
    }
}
