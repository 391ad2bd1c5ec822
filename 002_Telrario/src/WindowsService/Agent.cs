/*
 * Hosts a ServiceManager for the Windows service: Start runs startup on a thread-pool task so the
 * caller returns at once, and Stop cancels that startup, then stops and disposes the manager.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telrario.AgentServices;
using Telrario.AgentServices.Logs;

namespace Telrario.WindowsService
{
    public partial class Agent
    {
        private readonly ServiceManager _serviceManager;
        private readonly CancellationTokenSource _startupTokenSource = new CancellationTokenSource();

        public Agent(ServiceManager serviceManager)
        {
            _serviceManager = serviceManager;
        }

        public void Start()
        {
            Task.Run(() => Start(_serviceManager, _startupTokenSource.Token),
                _startupTokenSource.Token);
        }

        public void Stop()
        {
            // Cancelling first keeps a startup task that has not begun from running against a
            // manager about to be disposed.
            _startupTokenSource.Cancel();
            _serviceManager.Stop();
            _serviceManager.Dispose();
        }

        private static void HandleServiceStartException(Exception ex)
        {
            new EventLogger().LogEvent(Common.Logs.TelrarioLogLevel.Error,
                $"DotnetAgentService failed to start:\r\n" + ex);
            // The process ends with exit code 7, after the error is written to the event log.
            Environment.Exit(7);
        }
    }
}
