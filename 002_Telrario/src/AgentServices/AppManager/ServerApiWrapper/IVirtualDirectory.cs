namespace Telrario.AgentServices.AppManager.ServerApiWrapper
{
    public interface IVirtualDirectory
    {
        /// <summary>
        /// As configured, environment variables such as %SystemDrive% unexpanded.
        /// </summary>
        string PhysicalPath { get; }
    }
}
