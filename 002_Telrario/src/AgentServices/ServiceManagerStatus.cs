namespace Telrario.AgentServices
{
    /// <summary>
    /// Where ServiceManager's start has got to; a disabled agent stays at Initializing.
    /// </summary>
    public enum ServiceManagerStatus
    {
        Stopped,
        Initializing,
        Running
    }
}
