namespace Telrario.AgentServices.AppManager.ServerApiWrapper
{
    /// <summary>
    /// Opens IIS's configuration; each call gives a fresh view that the caller disposes.
    /// </summary>
    public interface IServerManagerFactory
    {
        IServerManager Create();
    }
}
