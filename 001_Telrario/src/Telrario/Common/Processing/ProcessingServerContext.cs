namespace Telrario.Common.Processing
{
    /// <summary>
    /// State shared between a worker and the processing server it runs.
    /// </summary>
    public class ProcessingServerContext
    {
        public ProcessingServerContext(string instanceId)
        {
            InstanceId = instanceId;
        }

        public string InstanceId { get; }

        /// <summary>
        /// Set once the processing server asked to stop; the worker then runs it no more.
        /// </summary>
        public bool ProcessingServerShutdownRequested { get; private set; }

        public void ShutdownProcessingServer()
        {
            ProcessingServerShutdownRequested = true;
        }
    }
}
