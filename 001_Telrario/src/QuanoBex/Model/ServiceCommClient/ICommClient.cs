/*
 * Client-side contract for querying the service for config settings, team server and sensor
 * status, applications, queued messages and application pools.
 */
namespace QuanoBex.Model.ServiceCommClient
{
    using Telrario.RemoteServices;
    using Telrario.RemoteServices.DataContracts;
    using Telrario.RemoteServices.DataContracts.Messages;
    using System;
    using System.Collections.Generic;

    internal interface ICommClient
    {
        AgentConfigSettings GetConfigSettings();
        TeamServerStatus GetTeamServerStatus();
        ServiceSensorStatus GetServiceSensorStatus();
        /// <summary>
        /// Takes a ServerType, where IRemoteTrayService instead has a separate method for each
        /// server kind.
        /// </summary>
        List<TrayApplication> GetApplications(ServerType serverType);
        List<ServiceMessage> GetQueuedMessages(DateTime lastMessageQueueRequest);
        List<TrayAppPool> GetApplicationPools();
    }
}
