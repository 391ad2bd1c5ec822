namespace Telrario.AgentServices.AppManager.ServerApiWrapper
{
    public interface IApplicationPool
    {
        string Name { get; }

        bool Enable32BitAppOnWin64 { get; }

        bool UseIntegratedPipelineMode { get; }

        /// <summary>
        /// The identity's name, for example "ApplicationPoolIdentity" or "NetworkService".
        /// </summary>
        string IdentityType { get; }

        /// <summary>
        /// "v4.0", "v2.0", or empty when the pool runs no managed code.
        /// </summary>
        string ClrVersion { get; }

        string UserName { get; }
    }
}
