/*
 * Converts IIS application pool wrappers into AppPoolInfo records. Each property is read through
 * its own getter, which logs a warning and returns a fallback value when the wrapper throws.
 * CreateDictionary calls Create for each pool and keys the result by the lowercased pool name.
 * When a pool reports no user name, Create derives one from the pool's identity type.
 */
using System;
using System.Collections.Generic;
using Telrario.AgentServices.AppManager.ServerApiWrapper;
using Telrario.AgentServices.Model;
using Telrario.Common.Logs;
using NLog;

namespace Telrario.AgentServices.AppManager
{
    /// <summary>
    /// Creates the data objects needed by IIS
    /// </summary>
    public class AppPoolInfoFactory
    {
        private static readonly ILogger Logger = NLogManager.CreateLogger("AppPoolInfoFactory");

        /// <summary>
        /// Create a dictionary which contains <seealso cref="AppPoolInfo"/>
        /// </summary>
        ///
        /// <param name="iisAppPools">
        /// Enumerable list of IApplicationPool to build the dictionary from
        /// </param>
        ///
        /// <returns>Dictionary containing <seealso cref="AppPoolInfo"/></returns>
        public Dictionary<string, AppPoolInfo> CreateDictionary(IEnumerable<IApplicationPool> iisAppPools)
        {
            // Keys are lowercased pool names, so callers must lowercase a name before looking it
            // up.
            var dict = new Dictionary<string, AppPoolInfo>();

            foreach (var iisAppPool in iisAppPools)
            {
                var poolInfo = Create(iisAppPool);
                // The name here is read directly rather than through GetName, so an exception from
                // it ends the whole build. Two pools whose names match once lowercased make Add
                // throw ArgumentException.
                dict.Add(iisAppPool.Name.ToLower(), poolInfo);
            }

            return dict;
        }

        /// <summary>
        /// Create an <seealso cref="AppPoolInfo"/>
        /// </summary>
        ///
        /// <param name="iisAppPool">
        /// The source IApplicationPool
        /// </param>
        ///
        /// <returns>AppPoolInfo</returns>
        public AppPoolInfo Create(IApplicationPool iisAppPool)
        {
            var name = GetName(iisAppPool);
            var x64 = GetX64(iisAppPool);
            var integratedPipelineMode = GetIntegratedPipelineMode(iisAppPool);
            var identity = GetIdentity(iisAppPool);
            var clrVersion = GetClrVersion(iisAppPool);
            var userName = GetUserName(iisAppPool);

            // A user name is derived only when the pool has none, either because no explicit
            // account is set or because the read failed and returned null.
            if (string.IsNullOrEmpty(userName))
            {
                // The userName passed in is null or empty. It comes back unchanged when the
                // identity is none of the four built-in types, including a null identity from a
                // failed read.
                userName = DetermineUserName(identity, userName, name);
            }

            return new AppPoolInfo(name, x64, integratedPipelineMode, identity, clrVersion, userName);
        }

        /// <summary>
        /// Maps built-in identity types to account names. ApplicationPoolIdentity uses the pool
        /// name, so pool "Shop" gives "Shop". NetworkService uses the machine account, so machine
        /// WEB01 gives "WEB01$".
        /// </summary>
        private static string DetermineUserName(string identity, string userName, string name)
        {
            if (identity == "ApplicationPoolIdentity")
            {
                userName = name;
            }
            else if (identity == "LocalSystem")
            {
                userName = "System";
            }
            else if (identity == "LocalService")
            {
                userName = "Local Service";
            }
            else if (identity == "NetworkService")
            {
                userName = Environment.MachineName + "$";
            }

            return userName;
        }

        /// <summary>
        /// Each getter below catches any exception from the wrapper, logs a warning, and returns a
        /// fallback. Strings fall back to null, bitness to false and pipeline mode to true.
        /// </summary>
        private static string GetName(IApplicationPool iisAppPool)
        {
            try
            {
                return iisAppPool.Name;
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Failed to access application pool name.");
            }

            return null;
        }

        private static bool GetX64(IApplicationPool iisAppPool)
        {
            try
            {
                // The result is the negation of Enable32BitAppOnWin64, so a pool that allows
                // 32-bit apps is reported as not 64-bit.
                return !iisAppPool.Enable32BitAppOnWin64;
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Failed to access application pool bitness.");
            }

            // A failed read reports the pool as 32-bit.
            return false;
        }

        private static bool GetIntegratedPipelineMode(IApplicationPool iisAppPool)
        {
            try
            {
                return iisAppPool.UseIntegratedPipelineMode;
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Failed to access application pool integrated pipeline mode.");
            }

            // A failed read assumes integrated pipeline mode.
            return true;
        }

        private static string GetIdentity(IApplicationPool iisAppPool)
        {
            try
            {
                return iisAppPool.IdentityType;
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Failed to access application pool identity.");
            }

            return null;
        }

        private static string GetClrVersion(IApplicationPool iisAppPool)
        {
            try
            {
                return iisAppPool.ClrVersion;
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Failed to access application pool ClrVersion.");
            }

            return null;
        }

        private static string GetUserName(IApplicationPool iisAppPool)
        {
            try
            {
                return iisAppPool.UserName;
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Failed to access application pool UserName.");
            }

            return null;
        }
    }
}
