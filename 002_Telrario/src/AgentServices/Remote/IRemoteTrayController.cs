using System;
using System.Collections.Generic;
using Telrario.AgentServices.Model;
using Telrario.RemoteServices.DataContracts;
using Telrario.RemoteServices.DataContracts.Messages;

namespace Telrario.AgentServices.Remote
{
    /// <summary>
    /// What the service tells the tray and what the tray's queries read.
    /// </summary>
    public interface IRemoteTrayController
    {
        void SendCoreMessage(string message);
        void SendError(CoreErrorType errorType, string message);
        void SetTeamServerConnected();
        void SetTeamServerDisconnected(string errorMessage, int statusCode);
        void AddApplication(ApplicationDefinition application);
        void RemoveApplication(string appPhysPath);
        void ResetApplicationStatistics();
        void SetAppPoolInfo(ICollection<AppPoolInfo> appPools);
        TeamServerStatus GetTeamServerStatus();
        ServiceSensorStatus GetServiceSensorStatus();
        List<TrayApplication> GetApplications();
        List<TrayApplication> GetIISExpressApplications();
        List<TrayAppPool> GetApplicationPools();
        List<ServiceMessage> GetQueuedMessages(DateTime lastQueryTime);
    }
}
