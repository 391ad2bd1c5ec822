/*
 * Walks every IIS site and application exposed by the server-manager wrapper and adds to an
 * ApplicationCollection each one that passes a chain of checks. Populate looks up each
 * application's pool by lower-cased name and takes the physical path of the application's first
 * virtual directory. AddApplication then runs the configuration and file-system checks in
 * ShouldAddApplication, builds the definition through the factory, and applies the
 * application-name filter last. Every rejection is logged and skipped rather than thrown.
 * Duplicates are checked against the collection as it grows, so for a shared folder the first site
 * visited wins.
 */
using System.Collections.Generic;
using Telrario.AgentServices.AppManager.ServerApiWrapper;
using Telrario.AgentServices.Exceptions;
using Telrario.AgentServices.Model;
using Telrario.Common.Logs;
using Telrario.Common.Utilities;
using Telrario.Common.Wrappers;
using NLog;

namespace Telrario.AgentServices.AppManager
{
    public class AppCollectionBuilder
    {
        private static readonly ILogger Logger = NLogManager.CreateLogger("AppCollectionBuilder");
        private readonly INameFilteringUtil _appPoolFilter;
        private readonly INameFilteringUtil _applicationFilter;
        private readonly IFileWrap _fileWrap;
        private readonly IApplicationDefinitionFactory _applicationFactory;
        private readonly AppPoolInfoFactory _appPoolFactory = new AppPoolInfoFactory();

        public AppCollectionBuilder(INameFilteringUtil appPoolFilter, INameFilteringUtil applicationFilter, IFileWrap fileWrap, IApplicationDefinitionFactory applicationFactory)
        {
            _appPoolFilter = appPoolFilter;
            _applicationFilter = applicationFilter;
            _fileWrap = fileWrap;
            _applicationFactory = applicationFactory;
        }

        /// <summary>
        /// Adds to apps in place. Entries already in the collection block later applications that
        /// point at the same physical path.
        /// </summary>
        public void Populate(ApplicationCollection apps, IServerManager serverManager)
        {
            Dictionary<string, AppPoolInfo> appPools = _appPoolFactory.CreateDictionary(serverManager.ApplicationPools);

            foreach (ISite site in serverManager.Sites)
            {
                foreach (IApplication app in site.Applications)
                {
                    // A missing key and a null entry are treated alike. Because the lookup key is
                    // lower-cased, a pool is found only if the dictionary holds it under its
                    // lower-case name.
                    if (!appPools.TryGetValue(app.ApplicationPoolName.ToLower(), out AppPoolInfo appPool) || appPool == null)
                    {
                        Logger.Warn("Application was reported by IIS configuration but Application Pool was not configured or missing - Site Name:'{0}', AppPath:'{1}', AppPool:'{2}'", site.Name, app.Path, app.ApplicationPoolName);
                        continue;
                    }

                    var physicalPath = DetermineAppPhysicalPath(app.VirtualDirectories);
                    AddApplication(apps, app, appPool, physicalPath, site.Name);
                }
            }
        }

        /// <summary>
        /// Only the first virtual directory is used, and an empty list yields null. Environment
        /// variables are expanded, so "%SystemDrive%\inetpub\wwwroot" becomes "C:\inetpub\wwwroot"
        /// when SystemDrive is "C:". No trailing backslash is added here.
        /// </summary>
        private string DetermineAppPhysicalPath(List<IVirtualDirectory> appVirtualDirectories)
        {
            if (appVirtualDirectories.Count == 0)
            {
                return null;
            }
            
            return System.Environment.ExpandEnvironmentVariables(appVirtualDirectories[0].PhysicalPath);
        }

        /// <summary>
        /// Order matters: the cheap checks run first, then the definition is created, then the name
        /// filter runs, since AppName exists only on the created definition.
        /// </summary>
        private void AddApplication(ApplicationCollection apps, IApplication app, AppPoolInfo appPool, string physicalPath, string siteName)
        {
            if (!ShouldAddApplication(apps, app, appPool, physicalPath))
            {
                return;
            }

            var telrarioApplication = CreateApplication(app, physicalPath, siteName);

            if (telrarioApplication == null)
            {
                return;
            }

            // Any result other than Passed drops the application, even though a definition was
            // already built for it.
            var filterResult = _applicationFilter.CheckName(telrarioApplication.AppName);
            if (filterResult != NameFilteringResult.Passed)
            {
                Logger.Info("IIS Application Discovered [{0}] and will not be analyzed because of application name allowlisting/denylisting - appName:'{1}' filter result:{2}.", app.Path, telrarioApplication.AppName, filterResult);
                return;
            }

            apps.Add(telrarioApplication);
            Logger.Debug(() => "Added application to collection - AppName: " + telrarioApplication.AppName);
        }

        /// <summary>
        /// Returns false at the first failing check, each logged at its own level. For example,
        /// "D:\site" is looked up as "D:\site\", so it matches an application already stored with
        /// that path.
        /// </summary>
        private bool ShouldAddApplication(ApplicationCollection apps, IApplication app, AppPoolInfo appPool, string physicalPath)
        {
            if (string.IsNullOrEmpty(physicalPath))
            {
                Logger.Warn("Application was reported by IIS configuration but did not have a virtual directory associated with it - Physical Path:'null', AppPath: {0}", app.Path);
                return false;
            }
            // Applications are deduplicated by physical path, keyed with the trailing backslash
            // that ApplicationDefinitionFactory adds, so a second site pointing at the same folder
            // is not added again.
            if (apps.ContainsApplication(physicalPath.EndsWith(@"\") ? physicalPath : physicalPath + @"\"))
            {
                Logger.Trace(() => "Application with physical path already in application collection. Path:" + app.Path + ", PhysicalPath:" + physicalPath);
                return false;
            }
            // An empty CLR version marks a pool with no managed code.
            if (string.IsNullOrEmpty(appPool.CLRVersion))
            {
                Logger.Info($"IIS Application Discovered [{app.Path}] and will not be analyzed because it does not contain managed code - AppPool [{app.ApplicationPoolName}] x64: {appPool.X64}, integratedPipeline: {appPool.IntegratedPipelineMode}.");
                return false;
            }
            // Only the exact, case-sensitive string "v2.0" is rejected at this point.
            if (appPool.CLRVersion == "v2.0")
            {
                Logger.Warn("IIS Application Discovered '" + app.Path + "' (" + app.ApplicationPoolName + "). This application will not be analyzed because the agent does not support analyzing CLR2 applications. If such support is required, then the legacy agent must be used (https://docs.vendor.example/en/legacy--net-framework-agent.html).");
                return false;
            }
            NameFilteringResult appPoolAllowListResult = _appPoolFilter.CheckName(app.ApplicationPoolName);
            if (appPoolAllowListResult != NameFilteringResult.Passed)
            {
                Logger.Info($"IIS Application Discovered [{app.Path}] and will not be analyzed because it did not pass app pool allowlist/denylist configuration. Result:[{appPoolAllowListResult}] - AppPool [{app.ApplicationPoolName}] CLR:{appPool.CLRVersion}.");
                return false;
            }
            // This is the only check that touches the file system, and it runs after all the
            // configuration checks have passed.
            if (!_fileWrap.DirectoryExists(physicalPath))
            {
                Logger.Warn("Application was reported by IIS configuration, but application directory not found on file system - Physical Path:" + physicalPath + ", AppPath:" + app.Path);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only WebConfigReadException is caught; any other exception propagates out of Populate. A
        /// null return makes AddApplication skip the application.
        /// </summary>
        private ApplicationDefinition CreateApplication(IApplication app, string physicalPath, string siteName)
        {
            try
            {
                return _applicationFactory.CreateFromService(siteName, physicalPath, app.Path);
            }
            catch (WebConfigReadException e)
            {
                Logger.Warn(e, "Could not read application settings from web.config.  Application will be added later if it is exercised.");
            }

            return null;
        }
    }
}
