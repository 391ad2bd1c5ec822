/*
 * Applies an application update to the agent's in-memory model of servers and applications.
 * Process checks that the update has a server path, app path and name, then resolves the server: a
 * registered path is used as is, an unregistered w3wp.exe maps to the detected full IIS server,
 * and an unregistered iisexpress.exe gets a new server that is registered on first sight. It then
 * finds the application by physical path, or creates it and hands it to the remote tray
 * controller. Finally it copies a changed status or name onto the application, keeps the name
 * cache in step, and records request counts.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Telrario.AgentServices.Model;
using Telrario.AgentServices.Model.ApplicationUpdate;
using Telrario.AgentServices.Pipes;
using Telrario.AgentServices.Remote;
using Telrario.Common.Configurations;
using Telrario.Common.Logs;
using Telrario.Common.SensorsMessages;

namespace Telrario.AgentServices.Pipes.Messages
{
	/// <summary>
	/// A state of an application from the perspective of the agent.
	/// </summary>
	public class TrayAppUpdateMessage
	{
		public TrayAppUpdate Update { get; }

		public TrayAppUpdateMessage(TrayAppUpdate update)
		{
			Update = update;
		}
	}
	public class TrayAppUpdateMessageHandler : ITrayAppUpdateMessageHandler
	{
		private static readonly NLog.ILogger Logger = NLogManager.CreateLogger("TrayAppUpdateMessageHandler");

		private readonly IConfiguration _config;
		private readonly IRemoteTrayController _remoteTrayController;
		private readonly IServiceData _serviceData;
		private readonly IApplicationNameCache _appNameCache;

		public TrayAppUpdateMessageHandler(IConfiguration config, IRemoteTrayController remoteTrayController, IServiceData serviceData, IApplicationNameCache appNameCache)
		{
			_config = config;
			_remoteTrayController = remoteTrayController;
			_serviceData = serviceData;
			_appNameCache = appNameCache;
		}

		public void Process(TrayAppUpdateMessage message)
		{
			var update = message?.Update;
			// A blank server path, app path or name drops the update before anything is looked up
			// or created; the null-conditional also covers a null message or update.
			if (string.IsNullOrWhiteSpace(update?.ServerPath)
				|| string.IsNullOrWhiteSpace(update.AppPath)
				|| string.IsNullOrWhiteSpace(update.AppName))
			{
				return;
			}

			var server = GetOrCreateServer(update);
			if (server == null)
			{
				return;
			}

			var app = GetOrCreateApp(server, update);
			if (app == null)
			{
				return;
			}

			try
			{
				// Only changed fields are written and logged, so repeated identical updates leave
				// the model untouched.
				if (app.Status != update.AppStatus)
				{
					Logger.Debug(() => string.Format("Received update with new application status. Previous '{0}', New '{1}', Name '{2}', Path '{3}'", app.Status, update.AppStatus, update.AppName, update.AppPath));
					app.Status = update.AppStatus;
				}

				if (app.AppName != update.AppName)
				{
					Logger.Debug(() => "Received update with new application name. Previous '" + app.AppName + @"', New '" + update.AppName + @"', Path '" + update.AppPath + "'");
					app.AppName = update.AppName;
					// The cache is keyed by physical path, so the new name is remembered for that
					// path.
					_appNameCache.SetName(update.AppPath, update.AppName);
				}

				// Counts are recorded only for apps in ShouldBeAnalyzed state with a positive
				// total; a total of zero leaves the previous count in place.
				if (update.AppStatus == ApplicationStatus.ShouldBeAnalyzed && update.TotalRequests > 0)
				{
					app.AppUpdate.SetRequestCount(update.TotalRequests);
				}
			}
			catch (NullReferenceException e)
			{
				if (message == null)
				{
					Logger.Trace(@"Error processing tray update message - message was null.", e);
					return;
				}

				// Null reference errors are logged at trace level with the update's fields and
				// swallowed, so they do not reach the caller.
				Logger.Trace($@"Error processing tray update message - App name: '{message.Update.AppName}'; App status: '{message.Update.AppStatus}'; App path: '{message.Update.AppPath}'; Server path: '{message.Update.ServerPath}'; Total requests: {message.Update.TotalRequests}", e);
			}
		}

		private ServerDefinition GetOrCreateServer(TrayAppUpdate update)
		{
			var serverPath = update.ServerPath;
			if (serverPath == null)
			{
				return null;
			}

			// Registered servers, keyed by their executable path, are returned before any special
			// casing.
			var server = _serviceData.GetServer(serverPath);
			if (server != null)
			{
				return server;
			}

			// An unregistered w3wp.exe path maps to the single full IIS server; if none was
			// detected, the update is discarded with a warning.
			if (serverPath.EndsWith(@"w3wp.exe", StringComparison.OrdinalIgnoreCase))
			{
				if (_serviceData.IISFullServer != null)
				{
					return _serviceData.IISFullServer;
				}

				Logger.Warn(() => $"Received application status from IIS but service did not detect IIS. Discarding application status message for app '{update.AppName}', path '{update.AppPath}', status '{update.AppStatus}'. Tray status may be incorrect.");
				return null;
			}

			// Any other unregistered path except iisexpress.exe is rejected.
			if (!serverPath.EndsWith(@"iisexpress.exe", StringComparison.OrdinalIgnoreCase))
			{
				Logger.Info(() => $"Received application update for unknown server '{update.ServerPath}', app '{update.AppName}', path '{update.AppPath}', status '{update.AppStatus}'");
				return null;
			}

			// The server is stored under its path, so later updates find it through GetServer; its
			// name comes from the "server.name" setting.
			server = new ServerDefinition("iis-express", serverPath, _config.GetStringValue("server.name"));
			_serviceData.AddServer(serverPath, server);

			return server;
		}

		private ApplicationDefinition GetOrCreateApp(ServerDefinition server, TrayAppUpdate update)
		{
			if (update.AppPath == null)
			{
				return null;
			}

			// Apps are matched by physical path, not name, so a renamed app keeps its definition.
			var app = server.Applications.GetByPhysicalPath(update.AppPath);
			if (app != null)
			{
				return app;
			}

			// A new app takes the update's name and status, so the checks in Process find nothing
			// to change apart from the request count.
			app = new ApplicationDefinition(update.AppPath)
			{
				AppName = update.AppName,
				AppUpdate = new AppUpdate(),
				IsIisExpress = server.IsIISExpress(),
				IsDetectedBySensorsOnly = true,
				Status = update.AppStatus
			};

			server.Applications.Add(app);
			// Each app is handed to the remote tray controller once, when it is created.
			_remoteTrayController.AddApplication(app);

			return app;
		}
	}
}
