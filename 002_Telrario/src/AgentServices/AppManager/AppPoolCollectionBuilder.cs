/*
 * Turns the server manager's application pools into AppPoolInfo records, each with a status, an
 * application count and a list of application names. BuildList creates one record per pool through
 * AppPoolInfoFactory and DetermineStatus. DetermineApplications then walks every site's
 * applications, matches each one to a pool by name and resolves its physical path. An app already
 * in the supplied ApplicationCollection is counted under its existing name. Other apps are named
 * through the application definition factory, but only when building for the tray. Reporting keeps
 * only pools with status None and at least one counted app.
 */
using System.Collections.Generic;
using System.Linq;
using Telrario.AgentServices.AppManager.ServerApiWrapper;
using Telrario.AgentServices.Model;
using Telrario.Common.Utilities;
using Telrario.RemoteServices.DataContracts;

namespace Telrario.AgentServices.AppManager
{
    /// <summary>
    /// Uses the current IIS configuration state to determine what applications the agent should analyze.
    /// </summary>
    public class AppPoolCollectionBuilder
    {
        private readonly INameFilteringUtil _appPoolFilter;
        private readonly IApplicationDefinitionFactory _appFactory;
        /// <summary>
        /// One factory instance per builder, reused on every call.
        /// </summary>
        private readonly AppPoolInfoFactory _appPoolFactory = new AppPoolInfoFactory();

        public AppPoolCollectionBuilder(INameFilteringUtil appPoolFilter, IApplicationDefinitionFactory appFactory)
        {
            _appPoolFilter = appPoolFilter;
            _appFactory = appFactory;
        }

        /// <summary>
        /// The tray view keeps every pool whatever its status, and it also names apps that are not
        /// yet in the collection.
        /// </summary>
        public AppPoolInfo[] BuildForTray(ApplicationCollection apps, IServerManager serverManager)
        {
            return BuildList(apps, serverManager, true).ToArray();
        }

        /// <summary>
        /// Because includeAllApplications is false here, counts come only from apps already in the
        /// collection, so a pool hosting only unknown apps has AppCount 0 and is dropped along with
        /// any pool whose status is not None.
        /// </summary>
        public AppPoolInfo[] BuildForReporting(ApplicationCollection apps, IServerManager serverManager)
        {
            var appPools = new List<AppPoolInfo>();

            foreach (var appPool in BuildList(apps, serverManager, false))
            {
                if (appPool.AppCount <= 0 || appPool.Status != AppPoolStatus.None)
                {
                    continue;
                }

                appPools.Add(appPool);
            }

            return appPools.ToArray();
        }

        private List<AppPoolInfo> BuildList(ApplicationCollection apps, IServerManager serverManager, bool includeAllApplications)
        {
            var appPoolInfos = new List<AppPoolInfo>();
            foreach (IApplicationPool appPool in serverManager.ApplicationPools)
            {
                var appPoolInfo = _appPoolFactory.Create(appPool);

                // Status depends only on the CLR version and the name filter, and it does not stop
                // applications from being attached to the pool later.
                appPoolInfo.Status = DetermineStatus(appPoolInfo.CLRVersion, appPoolInfo.Name);

                appPoolInfos.Add(appPoolInfo);
            }

            DetermineApplications(appPoolInfos, apps, serverManager, includeAllApplications);
            return appPoolInfos;
        }

        /// <summary>
        /// Checks run in order and the first match wins. An empty CLR version gives
        /// NotAnalyzedNoManaged before the filter is consulted. "V2.0" in any case gives
        /// NotAnalyzedDueToClr2 even if the pool name is denylisted.
        /// </summary>
        private AppPoolStatus DetermineStatus(string clrVersion, string appPoolName)
        {
            if (string.IsNullOrEmpty(clrVersion))
            {
                return AppPoolStatus.NotAnalyzedNoManaged;
            }

            if ("v2.0".Equals(clrVersion, System.StringComparison.OrdinalIgnoreCase))
            {
                return AppPoolStatus.NotAnalyzedDueToClr2;
            }

            var appPoolAllowListResult = _appPoolFilter.CheckName(appPoolName);

            // Any other filter result falls through to None.
            switch (appPoolAllowListResult)
            {
                case NameFilteringResult.NotInAllowlist:
                    return AppPoolStatus.BlockedByAllowlist;
                case NameFilteringResult.Denylisted:
                    return AppPoolStatus.Denylisted;
            }

            return AppPoolStatus.None;
        }

        private void DetermineApplications(List<AppPoolInfo> appPools, ApplicationCollection apps, IServerManager serverManager, bool includeAllApplications)
        {
            foreach (var site in serverManager.Sites)
            {
                foreach (var app in site.Applications)
                {
                    // Apps whose pool name matches no collected pool are skipped and counted
                    // nowhere.
                    var appPool = GetAppPoolForApp(appPools, app.ApplicationPoolName);
                    if (appPool == null)
                    {
                        continue;
                    }

                    var physicalPath = GetPhysicalPathForApp(app);
                    if (physicalPath == null)
                    {
                        continue;
                    }

                    var telrarioApp = apps.GetByPhysicalPath(physicalPath);

                    //created applications from agent, then add app name to the apppool, then skip every other application
                    if (telrarioApp != null && telrarioApp.AppName != null)
                    {
                        appPool.AppCount++;
                        appPool.ApplicationNames.Add(telrarioApp.AppName);
                        continue;
                    }

                    // When reporting, apps not found in the collection are ignored.
                    if (!includeAllApplications)
                    {
                        continue;
                    }

                    // A null name from the factory means the app is skipped and not counted.
                    var appName = _appFactory.GetAppName(physicalPath, app.Path, site.Name);
                    if (appName == null)
                    {
                        continue;
                    }

                    appPool.AppCount++;
                    appPool.ApplicationNames.Add(appName);
                }
            }
        }

        private static AppPoolInfo GetAppPoolForApp(List<AppPoolInfo> appPools, string appPoolName)
        {
            // IIS pool names ignore case, as AppCollectionBuilder's lower-case match does.
            return appPools.FirstOrDefault(ap => string.Equals(ap.Name, appPoolName, System.StringComparison.OrdinalIgnoreCase));
        }

        private static string GetPhysicalPathForApp(IApplication app)
        {
            // Only the first virtual directory supplies the path, and an app with none is skipped.
            var virtualDirectory = app.VirtualDirectories.FirstOrDefault();
            if (virtualDirectory == null)
            {
                return null;
            }

            string physicalPath = virtualDirectory.PhysicalPath;
            if (string.IsNullOrEmpty(physicalPath))
            {
                return null;
            }
            // Environment variables are expanded before the path is used to look up the collection
            // and to name the app.
            physicalPath = System.Environment.ExpandEnvironmentVariables(physicalPath);

            // Both "C:\site" and "C:\site\" come out as "C:\site\", so every path passed on has
            // the same trailing-backslash form.
            if (!physicalPath.EndsWith("\\"))
            {
                physicalPath += "\\";
            }

            return physicalPath;
        }
    }
}
