/*
 * Reads IIS configuration through a server manager obtained from the factory, to fill an
 * application collection and to list application pools. DetectApplicationsOnIIS populates the
 * collection and then gives each application the directories found for its physical path. Any
 * exception in either step is logged, and the collection keeps whatever was added before the
 * failure. The pool methods hand a freshly created server manager to the pool builder for the tray
 * or reporting view.
 */
using System.Linq;
using Telrario.AgentServices.AppManager.ServerApiWrapper;
using Telrario.AgentServices.Model;
using Telrario.Common.Configurations;
using Telrario.Common.Logs;
using Telrario.Common.Utilities;
using Telrario.Common.Wrappers;
using NLog;

namespace Telrario.AgentServices.AppManager
{
    public class IIS7ServerManagerHelper : IIIS7ServerManagerHelper
    {
        private static readonly ILogger Logger = NLogManager.CreateLogger("IIS7ServerManagerHelper");

        private readonly IServerManagerFactory _serverManagerFactory;
        private readonly AppCollectionBuilder _appCollectionBuilder;
        private readonly AppPoolCollectionBuilder _appPoolCollectionBuilder;
        private readonly AppDirectoryFinder _appDirectoryFinder;

        /// <summary>
        /// Both builders share the app pool name filter; the application name filter applies to
        /// the names the application factory gives.
        /// </summary>
        public IIS7ServerManagerHelper(IServerManagerFactory serverManagerFactory, IConfiguration config, IFileWrap fileWrap, IApplicationDefinitionFactory applicationFactory)
        {
            // Each filter reads a denylist setting and an allowlist setting from the
            // configuration.
            var appPoolFilter = new NameFilteringUtil(config, telrario.agent.dotnet.app_pool_denylist, telrario.agent.dotnet.app_pool_allowlist);
            var applicationFilter = new NameFilteringUtil(config, telrario.agent.dotnet.application_denylist, telrario.agent.dotnet.application_allowlist);

            _serverManagerFactory = serverManagerFactory;
            _appCollectionBuilder = new AppCollectionBuilder(appPoolFilter, applicationFilter, fileWrap, applicationFactory);
            _appPoolCollectionBuilder = new AppPoolCollectionBuilder(appPoolFilter, applicationFactory);
            _appDirectoryFinder = new AppDirectoryFinder(fileWrap);
        }

        public void DetectApplicationsOnIIS(ApplicationCollection apps)
        {

            // The server manager is disposed when detection ends, including after a logged
            // failure.
            using (var serverManager = _serverManagerFactory.Create())
            {

                try
                {
                    
                    // Population must come first because the directory lookup compares each
                    // application against the full set.
                    _appCollectionBuilder.Populate(apps, serverManager);
                    PopulateDirectories(apps);
                }
                catch (System.Exception e)
                {
                    Logger.Warn(e, "An error occured while detecting IIS7 applications.");
                }
            }
        }

        private void PopulateDirectories(ApplicationCollection apps)
        {
            // The collection is materialized once, so every lookup sees the same complete list,
            // including the application being updated.
            var list = apps.ToList();
            foreach (var app in list)
                app.Directories = _appDirectoryFinder.FindDirectoriesForApplication(app.PhysicalPath, list).ToList();
        }

        public AppPoolInfo[] GetAppPoolsForTray(ApplicationCollection apps)
        {
            // A new server manager is created on each call and passed to the builder.
            return _appPoolCollectionBuilder.BuildForTray(apps, _serverManagerFactory.Create());
        }

        public AppPoolInfo[] GetAppPoolsForReporting(ApplicationCollection apps)
        {
            return _appPoolCollectionBuilder.BuildForReporting(apps, _serverManagerFactory.Create());
        }
    }
}
