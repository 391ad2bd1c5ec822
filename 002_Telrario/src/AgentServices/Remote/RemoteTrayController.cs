/*
 * Collects the state that a tray client polls for: a capped queue of service messages, tracked
 * applications split into IIS Express and other apps (each keyed by physical path), the latest app
 * pool snapshot and the team server connection state. Producers call the Send, Set, Add and Remove
 * methods, and the Get methods build lists from that state. Each collection has its own lock, and
 * the app pool list is swapped by reference instead. Renames from the application name cache are
 * applied by removing and re-adding the non-Express entry, and Dispose undoes the subscription
 * made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrario.AgentServices.Model;
using Telrario.Common.Configurations;
using Telrario.RemoteServices.DataContracts;
using Telrario.RemoteServices.DataContracts.Messages;
using static Telrario.RemoteServices.DataContracts.TrayApplication;

namespace Telrario.AgentServices.Remote
{
    public class RemoteTrayController : IRemoteTrayController, IDisposable
    {
        /// <summary>
        /// Upper bound on queued messages; past it the oldest message is dropped, so a client that
        /// polls too rarely loses the earliest ones.
        /// </summary>
        private const int QueueMaxCount = 50;

        private readonly IConfiguration _config;
        private readonly IApplicationNameCache _appNameCache;

        /// <summary>
        /// Null until either SetTeamServer method runs, which GetTeamServerStatus reports as
        /// Unknown.
        /// </summary>
        private bool? _teamServerConnected;
        private readonly List<ServiceMessage> _messageQueue = new List<ServiceMessage>();
        /// <summary>
        /// Keyed by ApplicationDefinition.PhysicalPath; adding the same path again replaces the
        /// earlier pair.
        /// </summary>
        private readonly Dictionary<string, ApplicationPair> _remoteApps = new Dictionary<string, ApplicationPair>();
        private readonly Dictionary<string, ApplicationPair> _remoteExpressApps = new Dictionary<string, ApplicationPair>();
        private readonly object _messageQueueLock = new object();
        private readonly object _appLock = new object();
        private readonly object _expressAppLock = new object();
        /// <summary>
        /// Replaced as a whole by SetAppPoolInfo rather than edited in place.
        /// </summary>
        private List<TrayAppPool> _remoteAppPools = new List<TrayAppPool>();
        

        public RemoteTrayController(IConfiguration config, IApplicationNameCache appNameCache)
        {
            _config = config;
            _appNameCache = appNameCache;
            // Subscribes to renames; Dispose removes this handler.
            _appNameCache.ApplicationNameCacheUpdated += OnApplicationNameCacheUpdated;
        }

        private void OnApplicationNameCacheUpdated(object sender, ApplicationNameCacheUpdatedArg e)
        {
            lock (_appLock)
            {
                // Only non-Express apps are looked up, so a rename for an IIS Express path has no
                // effect here.
                if (_remoteApps.TryGetValue(e.PhysicalPath, out var pair))
                {
                    // Re-adding builds a new ApplicationPair whose TrayApplication carries the new
                    // name; setting AppName alone would leave the cached tray object with the old
                    // one. Monitor locks are re-entrant, so the calls that take _appLock again do
                    // not block.
                    RemoveApplication(e.PhysicalPath);
                    pair.AppDefinition.AppName = e.Name;
                    AddApplication(pair.AppDefinition);
                }
            }
        }

        public void SendCoreMessage(string message)
        {
            AddMessage(new CoreMessage(message));
        }

        public void SendError(CoreErrorType errorType, string message)
        {
            AddMessage(new CoreError(message, errorType));
        }

        public void SendNotificationMessage(string message, int timeout, NotificationType type)
        {
            AddMessage(new NotificationMessage(message, timeout, type));
        }

        public void SetTeamServerDisconnected(string errorMessage, int statusCode)
        {
            _teamServerConnected = false;
            // Both the flag read by GetTeamServerStatus and a queued update are produced, so a
            // client sees the change whether it polls status or messages.
            AddMessage(new TeamServerUpdateMessage(TeamServerStatus.Disconnected, errorMessage, statusCode));
        }

        public void SetTeamServerConnected()
        {
            _teamServerConnected = true;
            AddMessage(new TeamServerUpdateMessage(TeamServerStatus.Connected));
        }

        private void AddMessage(ServiceMessage remoteMessage)
        {
            lock (_messageQueueLock)
            {
                _messageQueue.Add(remoteMessage);
                // Trace: with 50 messages queued, the 51st is appended to make 51, and index 0,
                // the oldest, is removed to return to 50.
                if (_messageQueue.Count > QueueMaxCount)
                {
                    _messageQueue.RemoveAt(0);
                }
            }
        }

        public void AddApplication(ApplicationDefinition application)
        {
            var newPair = new ApplicationPair(application);
            // IsIisExpress picks which dictionary and lock hold the entry.
            if (application.IsIisExpress)
            {
                lock (_expressAppLock)
                {
                    _remoteExpressApps[application.PhysicalPath] = newPair;
                }
            }
            else
            {
                lock (_appLock)
                {
                    _remoteApps[application.PhysicalPath] = newPair;
                }
            }
        }

        /// <summary>
        /// The path is removed from both dictionaries, each under its own lock, because the caller
        /// does not say which kind it was; a path in neither is a no-op.
        /// </summary>
        public void RemoveApplication(string appPhysPath)
        {
            lock (_appLock)
            {
                if (_remoteApps.ContainsKey(appPhysPath))
                {
                    _remoteApps.Remove(appPhysPath);
                }
            }

            lock (_expressAppLock)
            {
                if (_remoteExpressApps.ContainsKey(appPhysPath))
                {
                    _remoteExpressApps.Remove(appPhysPath);
                }
            }
        }

        public void ResetApplicationStatistics()
        {
            lock (_appLock)
            {
                foreach (var pair in _remoteApps.Values)
                {
                    pair.AppDefinition.AppUpdate.ResetStatistics();
                }
            }

            lock (_expressAppLock)
            {
                foreach (var pair in _remoteExpressApps.Values)
                {
                    pair.AppDefinition.AppUpdate.ResetStatistics();
                }
            }
        }

        public void SetAppPoolInfo(ICollection<AppPoolInfo> appPools)
        {
            // Each pool's display strings go into a new list, which is published only once
            // complete.
            var tempPoolList = new List<TrayAppPool>(appPools.Count);

            foreach (var info in appPools)
            {
                var strClrVersion = "N/A";
                // A null or empty CLR version yields "N/A"; otherwise every "v" is stripped and
                // the bitness appended, so "v4.0" with X64 true becomes "4.0 (x64)".
                if (!string.IsNullOrEmpty(info.CLRVersion))
                {
                    var clrVersion = info.CLRVersion?.Replace("v", string.Empty) ?? "0.0";
                    strClrVersion = $"{clrVersion}{(info.X64 ? " (x64)" : " (x32)")}";
                }

                // The identity ApplicationPoolIdentity is shortened to AppPoolIdentity, and the
                // pipeline flag becomes IPM when integrated or CPM otherwise.
                var appPool = new TrayAppPool
                {
                    Name = info.Name,
                    Applications = info.ApplicationNames.ToArray(),
                    ClrVersion = strClrVersion,
                    Identity = info.Identity == "ApplicationPoolIdentity" ? "AppPoolIdentity" : info.Identity,
                    PipelineMode = info.IntegratedPipelineMode ? "IPM" : "CPM",
                    User = info.UserName,
                    PoolStatus = info.Status
                };

                tempPoolList.Add(appPool);
            }
            
            // If this method is called multiple times, it's possible for this method to be called on
            // another thread when this method is right in the middle of updating the app pools.
            // This can cause issues between the service and tray that can break the app pool
            // manager tab in the tray. To prevent this, we'll build a fresh list of app pools and
            // use reference assignment, which is an atomic operation in C#.
            _remoteAppPools = tempPoolList;
        }

        public void SendCloseTrayMessage()
        {
            AddMessage(new CloseTrayMessage());
        }

        /***
         * All Get Methods
         */
        public TeamServerStatus GetTeamServerStatus()
        {
            // Null means neither connect nor disconnect has been reported yet.
            if (!_teamServerConnected.HasValue)
            {
                return TeamServerStatus.Unknown;
            }

            return _teamServerConnected.Value ? TeamServerStatus.Connected : TeamServerStatus.Disconnected;
        }

        public ServiceSensorStatus GetServiceSensorStatus()
        {
            // Reflects the "enable" configuration value at call time, not any state tracked here.
            return _config.GetBoolValue("enable") ? ServiceSensorStatus.Running : ServiceSensorStatus.Stopped;
        }

        public List<TrayApplication> GetApplications()
        {
            var apps = new List<TrayApplication>();
            lock (_appLock)
            {
                foreach (var pair in _remoteApps.Values)
                {
                    // GetUpdatedTrayApplication refreshes and returns the pair's own
                    // TrayApplication, so the list holds shared instances that later calls
                    // overwrite.
                    apps.Add(pair.GetUpdatedTrayApplication());
                }
            }
            return apps;
        }
        
        public List<TrayApplication> GetIISExpressApplications()
        {
            var apps = new List<TrayApplication>();
            lock(_expressAppLock)
            {
                foreach (var pair in _remoteExpressApps.Values)
                {
                    apps.Add(pair.GetUpdatedTrayApplication());
                }
            }
            return apps;
        }

        public List<TrayAppPool> GetApplicationPools()
        {
            var pools = new List<TrayAppPool>();
            lock (_appLock)
            {
                // Copies the references into a new list, so later replacement of _remoteAppPools
                // does not change what the caller holds.
                foreach (var pool in _remoteAppPools)
                {
                    pools.Add(pool);
                }
            }
            return pools;
        }

        /// <summary>
        /// Returns any messages that have been queued after the last query time
        /// </summary>
        /// <param name="lastQueryTime">The last time that the GetQueuedMessages was called</param>
        /// <returns>null if there are no messages after the last query time</returns>
        public List<ServiceMessage> GetQueuedMessages(DateTime lastQueryTime)
        {
            lock (_messageQueueLock)
            {
                if (_messageQueue.Count == 0)
                {
                    return null;
                }

                // The newest message is checked first: if it is older than lastQueryTime, nothing
                // new exists and null is returned without scanning.
                var lastTime = _messageQueue[_messageQueue.Count - 1].TimeStamp;
                if (lastTime.CompareTo(lastQueryTime) < 0)
                {
                    return null;
                }

                // MinValue marks a first query; a copy of the whole queue is returned, since the
                // caller reads it outside the lock.
                if (lastQueryTime == DateTime.MinValue)
                {
                    return new List<ServiceMessage>(_messageQueue);
                }

                // Scans from the oldest message for the first one stamped at or after
                // lastQueryTime, so equal stamps count as new. For example, stamps 10, 20 and 30
                // with lastQueryTime 20 give index 1 and a copy holding the messages stamped 20
                // and 30.
                var firstMessageIndex = 0;
                while (firstMessageIndex < _messageQueue.Count)
                {
                    var time = _messageQueue[firstMessageIndex].TimeStamp;
                    if (time.CompareTo(lastQueryTime) < 0)
                    {
                        firstMessageIndex++;
                        continue;
                    }

                    return _messageQueue.GetRange(firstMessageIndex, _messageQueue.Count - firstMessageIndex);
                }
                
            }

            return null;
        }
        
        /// <summary>
        /// Releases all resources used by this <see cref="RemoteTrayController"/> class.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribing drops the cache's reference to this controller's handler.
            _appNameCache.ApplicationNameCacheUpdated -= OnApplicationNameCacheUpdated;
        }

        /// <summary>
        /// Provides a mapping between <see cref="ApplicationDefinition"/> and <see cref="TrayApplication"/>
        /// </summary>
        public class ApplicationPair
        {
            public ApplicationDefinition AppDefinition { get; }
            /// <summary>
            /// Created once per pair; GetUpdatedTrayApplication mutates and returns this same
            /// instance.
            /// </summary>
            private readonly TrayApplication _trayApp;

            public ApplicationPair(ApplicationDefinition appDef)
            {
                AppDefinition = appDef;
                // Name and path are copied only here, which is why a rename needs a new pair.
                _trayApp = new TrayApplication
                {
                    ApplicationName = appDef.AppName,
                    PhysicalPath = appDef.PhysicalPath
                };
            }

            public TrayApplication GetUpdatedTrayApplication()
            {
                // Status, attachment, last activity and request count are copied fresh on each
                // call.
                _trayApp.Status = AppDefinition.Status;
                _trayApp.AgentAttached = AppDefinition.IsAppAnalyzed;
                _trayApp.LastActivity = AppDefinition.TimeOfLastChange;
                _trayApp.UrlsAnalyzed = AppDefinition.RequestCount;
                return _trayApp;
            }
        }
    }
}
