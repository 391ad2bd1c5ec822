/*
 * Builds application definitions for IIS-hosted apps from a site name, physical path and virtual
 * path, and settles each app's name. The physical path is normalized before it is used as the key
 * into the shared name cache. A name is looked up first in that cache, then in the
 * "application.name" configuration value, and only then derived from the virtual path or site
 * name. Every non-empty name chosen is written back to the cache under the same normalized path.
 */
using Telrario.AgentServices.Model;
using Telrario.Common.Configurations;
using Telrario.Common.Logs;
using Telrario.Common.SensorsMessages;
using System;
using ApplicationDefinition = Telrario.AgentServices.Model.ApplicationDefinition;
using AppUpdate = Telrario.AgentServices.Model.ApplicationUpdate.AppUpdate;
using NLog;

namespace Telrario.AgentServices
{
    public class ApplicationDefinitionFactory : IApplicationDefinitionFactory
    {
        private static readonly ILogger Logger =
            NLogManager.CreateLogger("ApplicationDefinitionFactory");

        private readonly IConfiguration _config;
        private readonly IApplicationNameCache _appNameCache;

        public ApplicationDefinitionFactory(IConfiguration config, IApplicationNameCache appNameCache)
        {
            _config = config;
            _appNameCache = appNameCache;
        }

        public ApplicationDefinition CreateFromService(string siteName, string physicalPath, string virtualPath)
        {
            Logger.Trace(() =>
                $"Creating ApplicationDefinition from IIS - " +
                $"virtual path: {virtualPath}, siteName: {siteName}");

            //Environment.ExpandEnvironmentVariables doesn't do anything unless the string has a % character which indicates a variable
            physicalPath = Environment.ExpandEnvironmentVariables(physicalPath);

            // Variables are expanded before the slash check, so a path like
            // "%SystemDrive%\inetpub\app" is expanded first and then becomes "...\inetpub\app\".
            // Always ending in a backslash keeps cache keys for the same folder identical.
            if (!physicalPath.EndsWith(@"\"))
            {
                physicalPath += @"\";
            }

            return new ApplicationDefinition(physicalPath)
            {
                Status = ApplicationStatus.Unreported,
                IsIisExpress = false,
                IsDetectedBySensorsOnly = false,
                AppUpdate = new AppUpdate(),
                AppName = GetAppName(physicalPath, virtualPath, siteName)
            };
        }


        /// <summary>
        /// Because default names are also cached, a second call for the same physical path finds
        /// the name in the cache and logs it as a custom name.
        /// </summary>
        public string GetAppName(string physPath, string vPath, string siteName)  
        {  
            string appName;  
            // First check for a custom name
            appName = DetermineCustomAppName(physPath);  
            if (!string.IsNullOrEmpty(appName))  
            {  
               Logger.Info(() =>  
                  $"Using custom AppName '{appName}' for app with vPath '{vPath}' on site '{siteName}'.");  
            }  
            else  
            {  
               appName = DetermineDefaultAppName(vPath, siteName);  
            }  

            // Only cache a non-empty name  
            if (!string.IsNullOrEmpty(appName))  
            {  
               // SetName also raises the cache's update event, so subscribers hear about every
               // name chosen here, including default ones.
               _appNameCache.SetName(physPath, appName);  
            }  

            return appName;  
        }

        /// <summary>
        /// A cached name wins over configuration, and the configured "application.name" applies to
        /// any app with no cached entry.
        /// </summary>
        private string DetermineCustomAppName(string physPath)
        {
            // Check if a custom/user-specifed app name exists in the cache
            string appName = _appNameCache.GetName(physPath);
            if (string.IsNullOrEmpty(appName))
            {
                // Check for a user-specified app name in the config
                appName = _config.GetStringValue("application.name");
            }

            return appName;
        }

        
        /// <summary>
        /// For example, "/shop/" becomes "shop/" and then "shop", while "/" becomes "" and falls
        /// back to the site name, such as "Default Web Site".
        /// </summary>
        private string DetermineDefaultAppName(string vPath, string siteName)
        {
            string appName = vPath;

            // drop the leading slash
            appName = appName.Remove(0, 1);

            // if we ended up with an empty virtual path string, fall back to the site name
            if (string.IsNullOrEmpty(appName))
            {
                appName = siteName;
            }

            // chop off trailing slash
            if (appName.Length > 0 && appName.EndsWith("/"))
            {
                appName = appName.Substring(0, appName.Length - 1);
            }

            return appName;
        }
    }
}
