/*
 * Applies a profiler status report for one application pool to the pool records held in
 * IServiceData. Only when a record actually changes does it send the whole pool collection to the
 * tray through IRemoteTrayController. Reports with no pool name, or that arrive while IIS is not
 * present, are dropped.
 */
using Telrario.AgentServices.Remote;
using Telrario.RemoteServices.DataContracts;

namespace Telrario.AgentServices.Pipes.Messages
{
    public class ProfilerStatusMessageHandler : IProfilerStatusMessageHandler
    {
        private readonly IServiceData _data;
        private readonly IRemoteTrayController _remoteTrayController;

        public ProfilerStatusMessageHandler(IServiceData data, IRemoteTrayController remoteTrayController)
        {
            _data = data;
            _remoteTrayController = remoteTrayController;
        }

        public void Process(ProfilerStatusMessage message)
        {
            this.UpdateAppPoolStatus(message.AppPoolName, message.Status);
        }

        private void UpdateAppPoolStatus(string appPoolName, int status)
        {
            if (string.IsNullOrEmpty(appPoolName))
            {
                return;
            }

            if (!_data.IsIISPresent)
            {
                return;
            }

            // The tray is told only when something changed, so repeated reports of the same status
            // cause no traffic.
            if (UpdateAppPoolStatus(_data, appPoolName, status))
            {
                _remoteTrayController.SetAppPoolInfo(_data.AppPools.Values);
            }
        }

        /// <summary>
        /// Names are compared ordinally, ignoring case, and the loop stops at the first matching
        /// pool whose status differs. The int is cast with no range check, so any value becomes an
        /// AppPoolStatus.
        /// </summary>
        private static bool UpdateAppPoolStatus(IServiceData data, string appPoolName, int status)
        {
            bool changed = false;

            foreach (var appPool in data.AppPools.Values)
            {
                if (string.Compare(appPool.Name, appPoolName, System.StringComparison.OrdinalIgnoreCase) != 0)
                {
                    continue;
                }

                var newStatus = (AppPoolStatus)status;
                if (appPool.Status == newStatus)
                {
                    continue;
                }

                appPool.Status = newStatus;
                changed = true;

                break;
            }

            return changed;
        }
    }
}
