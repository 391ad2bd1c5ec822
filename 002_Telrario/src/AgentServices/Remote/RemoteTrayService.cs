/*
 * Exposes the tray-facing reads as a service endpoint, forwarding each of them to
 * IRemoteTrayController, and assembles agent configuration settings from configuration and the
 * directory provider. The single-instance service behavior means one object answers every client
 * call, so shared state depends on the controller's own locking.
 */
using System;
using System.Collections.Generic;
using Telrario.Common.Configurations;
using Telrario.Common.Utilities;
using Telrario.RemoteServices;
using Telrario.RemoteServices.DataContracts;
using Telrario.RemoteServices.DataContracts.Messages;

namespace Telrario.AgentServices.Remote
{
    [System.ServiceModel.ServiceBehavior(InstanceContextMode = System.ServiceModel.InstanceContextMode.Single)]
    public class RemoteTrayService : IRemoteTrayService
    {
        private readonly IConfiguration _config;
        private readonly IRemoteTrayController _remoteTrayController;
        private readonly ITelrarioDirectoryProvider _directoryProvider;
        
        public RemoteTrayService(IConfiguration config, IRemoteTrayController remoteTrayController, ITelrarioDirectoryProvider directoryProvider)
        {
            _config = config;
            _remoteTrayController = remoteTrayController;
            _directoryProvider = directoryProvider;
        }

        public AgentConfigSettings GetConfigSettings()
        {
            var configSettings = new AgentConfigSettings();

            // A missing URL or data directory becomes an empty string, so clients never receive
            // null for either field.
            configSettings.TeamServerLoginUrl = _config.GetStringValue("api.url") ?? string.Empty;
            configSettings.TelrarioDataDirectory = _directoryProvider.DataDirectory ?? string.Empty;
            
            return configSettings;
        }

        public List<TrayApplication> GetApplications()
        {
            return _remoteTrayController.GetApplications();
        }

        public List<TrayApplication> GetIISExpressApplications()
        {
            return _remoteTrayController.GetIISExpressApplications();
        }

        public List<TrayAppPool> GetApplicationPools()
        {
            return _remoteTrayController.GetApplicationPools();
        }

        /// <summary>
        /// Returns all queued messages since the last time this was called, or null if none exist
        /// </summary>
        /// <param name="lastQueryTime">The last time that this method was called</param>
        /// <returns>A list of queued messages, or null if none exist</returns>
        public List<ServiceMessage> GetQueuedMessages(DateTime lastQueryTime)
        {
            // Passing DateTime.MinValue returns the whole queue; any other time returns the
            // messages stamped at or after it, or null when there are none.
            return _remoteTrayController.GetQueuedMessages(lastQueryTime);
        }
        
        public TeamServerStatus GetTeamServerStatus()
        {
            return _remoteTrayController.GetTeamServerStatus();
        }

        public ServiceSensorStatus GetServiceSensorStatus()
        {
            return _remoteTrayController.GetServiceSensorStatus();
        }
    }
}
