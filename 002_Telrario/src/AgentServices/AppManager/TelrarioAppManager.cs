/*
 * Coordinates IIS application discovery. On Start, if IIS is present, it fills the IIS server's
 * application collection, optionally announces each application to the remote tray, and then
 * starts the application list watcher. It also returns application pools for reporting, or an
 * empty array when IIS is absent. Dispose only disposes the watcher.
 */
using System;
using Telrario.AgentServices.Model;
using Telrario.AgentServices.Remote;

namespace Telrario.AgentServices.AppManager
{
    public class TelrarioAppManager : ITelrarioAppManager, IDisposable
    {
        private readonly IIISFullAppListWatcher _applicationListWatcher;
        private readonly IServiceData _serviceData;
        private readonly IRemoteTrayController _remoteTrayController;
        private readonly IIIS7ServerManagerHelper _serverManagerHelper;

        public TelrarioAppManager(
            IIISFullAppListWatcher applicationListWatcher, 
            IServiceData serviceData, 
            IRemoteTrayController remoteTrayController,
            IIIS7ServerManagerHelper serverManagerHelper)
        {
            _applicationListWatcher = applicationListWatcher;
            _serviceData = serviceData;
            _remoteTrayController = remoteTrayController;
            _serverManagerHelper = serverManagerHelper;
        }

        public void Start()
        {
            // Without IIS, neither detection nor watching happens, and the watcher is never
            // started.
            if (!_serviceData.IsIISPresent) return;
            
            PopulateApplicationsForIIS(_serviceData.IISFullServer);
            // The watcher starts only after the initial detection has filled the collection.
            _applicationListWatcher.Start();
        }

        private void PopulateApplicationsForIIS(ServerDefinition iisFullServer)
        {
            _serverManagerHelper.DetectApplicationsOnIIS(iisFullServer.Applications);
            // Applications are sent to the tray only when the collection's flag allows it, and
            // each application is sent once per call.
            if (iisFullServer.Applications.ShouldSendRemoteNotifications)
            {
                foreach (var app in iisFullServer.Applications)
                    _remoteTrayController.AddApplication(app);
            }
        }

        public AppPoolInfo[] GetAppPoolsForReporting()
        {
            if (!_serviceData.IsIISPresent)
                return Array.Empty<AppPoolInfo>();
            
            return _serverManagerHelper.GetAppPoolsForReporting(_serviceData.IISFullServer.Applications);
        }

        public void Dispose()
        {
            // The watcher is disposed even when Start returned early without starting it.
            _applicationListWatcher.Dispose();
        }
    }
}
