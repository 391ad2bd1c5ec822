using System;
using System.Linq;
using Telrario.AgentServices.Model;
using Telrario.AgentServices.Remote;
using Telrario.Common.Configurations;
using Telrario.Common.Logs;
using NLog;

namespace Telrario.AgentServices.AppManager
{
    /// <summary>
    /// Keeps the full IIS server's applications and the service's app pools in step with IIS's
    /// configuration: fills the app pools at start, then reads applications and pools again
    /// whenever applicationHost.config changes and hands what changed to the tray.
    /// </summary>
    public class IISFullAppListWatcher : IIISFullAppListWatcher
    {
        private static readonly ILogger Logger = NLogManager.CreateLogger("IISFullAppListWatcher");

        private readonly IServiceData _serviceData;
        private readonly IRemoteTrayController _remoteTrayController;
        private readonly IIIS7ServerManagerHelper _serverManagerHelper;
        private readonly IConfiguration _config;
        private readonly FileBasedAppListWatcher _fileWatcher = new FileBasedAppListWatcher();
        private readonly object _updateLock = new object();

        public IISFullAppListWatcher(IServiceData serviceData, IRemoteTrayController remoteTrayController, IIIS7ServerManagerHelper serverManagerHelper, IConfiguration config)
        {
            _serviceData = serviceData;
            _remoteTrayController = remoteTrayController;
            _serverManagerHelper = serverManagerHelper;
            _config = config;
        }

        /// <summary>
        /// The caller sends the filled app pools to the tray. A configuration that cannot be read
        /// leaves them empty until it changes, as it leaves the applications. With file based
        /// watching turned off, applications and pools are read at start only.
        /// </summary>
        public void Start()
        {
            try
            {
                UpdateAppPools();
            }
            catch (Exception e)
            {
                Logger.Warn(e, "An error occured while reading IIS application pools.");
            }

            if (!_config.GetBoolValue(telrario.agent.dotnet.enable_file_based_app_watching))
            {
                Logger.Info("IIS configuration changes are not watched because file based app watching is disabled.");
                return;
            }

            _fileWatcher.PotentialAppListChange += OnPotentialAppListChange;
            _fileWatcher.Start();
        }

        /// <summary>
        /// Applications that left the configuration are removed, new ones added; those reported
        /// only by the sensors stay. A single write can raise several events; the lock runs them
        /// one after another.
        /// </summary>
        private void OnPotentialAppListChange(object sender, EventArgs e)
        {
            lock (_updateLock)
            {
                // Reading the pools throws on a configuration that cannot be read (a write can
                // raise the event before the file is complete), so nothing is removed then.
                UpdateAppPools();
                var apps = _serviceData.IISFullServer.Applications;
                var configured = new ApplicationCollection();
                _serverManagerHelper.DetectApplicationsOnIIS(configured);
                foreach (var app in apps.Where(a => !a.IsDetectedBySensorsOnly && !configured.ContainsApplication(a.PhysicalPath)))
                {
                    Logger.Info($"IIS application removed - AppName:'{app.AppName}', PhysicalPath:'{app.PhysicalPath}'");
                    apps.Remove(app.PhysicalPath);
                    _remoteTrayController.RemoveApplication(app.PhysicalPath);
                }

                var knownPaths = apps.Keys;
                _serverManagerHelper.DetectApplicationsOnIIS(apps);
                foreach (var app in apps.Where(a => !knownPaths.Contains(a.PhysicalPath)))
                {
                    Logger.Info($"New IIS application detected - AppName:'{app.AppName}', PhysicalPath:'{app.PhysicalPath}'");
                    if (apps.ShouldSendRemoteNotifications)
                        _remoteTrayController.AddApplication(app);
                }

                _remoteTrayController.SetAppPoolInfo(_serviceData.AppPools.Values.ToList());
            }
        }

        /// <summary>
        /// Pools are keyed by name. A known pool keeps its object and takes the new settings,
        /// status and application names; pools no longer configured are dropped.
        /// </summary>
        private void UpdateAppPools()
        {
            var appPools = _serverManagerHelper.GetAppPoolsForTray(_serviceData.IISFullServer.Applications);
            foreach (var appPool in appPools)
            {
                _serviceData.AppPools.AddOrUpdate(appPool.Name, appPool, (name, known) =>
                {
                    known.UpdateAppPoolWithChanges(appPool);
                    known.ApplicationNames.Clear();
                    known.ApplicationNames.AddRange(appPool.ApplicationNames);
                    return known;
                });
            }

            foreach (var name in _serviceData.AppPools.Keys.Except(appPools.Select(p => p.Name)))
            {
                _serviceData.AppPools.TryRemove(name, out _);
            }
        }

        public void Dispose()
        {
            _fileWatcher.PotentialAppListChange -= OnPotentialAppListChange;
            _fileWatcher.Dispose();
        }
    }
}
