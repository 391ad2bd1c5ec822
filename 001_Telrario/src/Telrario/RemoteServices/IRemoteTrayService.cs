/*
 * WCF service contract in which every member carries OperationContract, so all seven are exposed
 * as remote operations returning config settings, application lists, application pools, queued
 * messages and two statuses.
 */
using System;
using System.Collections.Generic;

namespace Telrario.RemoteServices
{
	using System.Diagnostics.CodeAnalysis;
	using System.ServiceModel;
	using DataContracts;
	using DataContracts.Messages;

	[ServiceContract]
	public interface IRemoteTrayService
	{
		[OperationContract]
		AgentConfigSettings GetConfigSettings();
		[OperationContract]
		List<TrayApplication> GetApplications();
		[OperationContract]
		List<TrayApplication> GetIISExpressApplications();
		[OperationContract]
		List<TrayAppPool> GetApplicationPools();
		/// <summary>
		/// Takes a DateTime, so callers must keep their last query time between calls.
		/// </summary>
		[OperationContract]
		List<ServiceMessage> GetQueuedMessages(DateTime lastQueryTime);
		[OperationContract]
		TeamServerStatus GetTeamServerStatus();
		[OperationContract]
		ServiceSensorStatus GetServiceSensorStatus();
	}
}
