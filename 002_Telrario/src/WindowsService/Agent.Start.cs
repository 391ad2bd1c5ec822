using System;
using System.Threading;
using Telrario.AgentServices;

namespace Telrario.WindowsService
{
    public partial class Agent
    {
        /// <summary>
        /// Runs the service manager's start on this machine's operating system; a failed start
        /// ends the process through HandleServiceStartException.
        /// </summary>
        private static void Start(ServiceManager serviceManager, CancellationToken cancellationToken)
        {
            try
            {
                serviceManager.Start(Environment.OSVersion, cancellationToken);
            }
            catch (Exception ex)
            {
                HandleServiceStartException(ex);
            }
        }
    }
}
