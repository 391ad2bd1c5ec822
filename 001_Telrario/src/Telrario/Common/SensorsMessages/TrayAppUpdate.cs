namespace Telrario.Common.SensorsMessages
{
    /// <summary>
    /// Used to send processes updated to the UI.
    /// </summary>
    public class TrayAppUpdate : ISensorMessage
    {
        /// <summary>
        /// The name of the application.
        /// </summary>
        public string AppName { get; set; }

        /// <summary>
        /// The full path to the application.
        /// </summary>
        public string AppPath { get; set; }

        /// <summary>
        /// The current status of the application.
        /// </summary>
        public ApplicationStatus AppStatus { get; set; }

        /// <summary>
        /// The full path to the application that is registered on the server.
        /// </summary>
        public string ServerPath { get; set; }

        /// <summary>
        /// Total number of requests that this agent has analyzed.
        /// </summary>
        public int TotalRequests { get; set; }
    }
}
