/*
 * Maps an IIS ApplicationPool onto IApplicationPool, reading each setting from the live object on
 * every access.
 */
using Microsoft.Web.Administration;

namespace Telrario.AgentServices.AppManager.ServerApiWrapper
{
    public class ApplicationPoolWrapper : IApplicationPool
    {
        private readonly ApplicationPool _appPool;

        public ApplicationPoolWrapper(ApplicationPool appPool)
        {
            _appPool = appPool;
        }

        public string Name => _appPool.Name;

        public bool Enable32BitAppOnWin64 => _appPool.Enable32BitAppOnWin64;

        /// <summary>
        /// Classic pipeline mode, or any mode but Integrated, reads as false.
        /// </summary>
        public bool UseIntegratedPipelineMode => _appPool.ManagedPipelineMode == ManagedPipelineMode.Integrated;

        /// <summary>
        /// The enum's name as text, e.g. NetworkService becomes "NetworkService".
        /// </summary>
        public string IdentityType => _appPool.ProcessModel.IdentityType.ToString();

        public string ClrVersion => _appPool.ManagedRuntimeVersion;

        public string UserName => _appPool.ProcessModel.UserName;
    }
}
