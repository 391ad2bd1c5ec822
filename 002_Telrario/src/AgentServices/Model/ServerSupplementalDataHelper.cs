using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using Microsoft.Win32;
using System.Reflection;
using Telrario.Common.TeamServerMessages.ServerSupplementalData;
using Telrario.Common.Serialization;
using Telrario.Common.TeamServerMessages;
using Telrario.Common.Logs;
using Telrario.Common;
using System.Threading;
using System.Threading.Tasks;
using Telrario.Common.Wrappers;
using Telrario.RemoteServices;
using Telrario.AgentServices.AppManager;

namespace Telrario.AgentServices.Model
{
    public class ServerSupplementalDataHelper
    {
        private readonly IRegistryWrap _registryWrap;
        private readonly IIISDetector _iisDetector;
        private readonly ITelrarioAppManager _appManager;

        public ServerSupplementalDataHelper(IRegistryWrap registryWrap, IIISDetector iisDetector, ITelrarioAppManager appManager)
        {
            _registryWrap = registryWrap;
            _iisDetector = iisDetector;
            _appManager = appManager;
        }

        public void Populate(ServerSupplementalData data)
        {
            if (_iisDetector.IsIISPresent())
            {
                data.ContainerName = "iis";
                data.ContainerVersion = _iisDetector.GetIISVersion();
            }

            var os = Environment.OSVersion;
            data.OSName = GetOperatingSystemName(os, _registryWrap);
            data.CustomProperties["os.version"] = os.Version.ToString();
            data.CustomProperties["os.servicepack"] = os.ServicePack;
            data.DotNetVersion = GetDotnetFrameworkVersion(_registryWrap);
            data.CPUArchitecture = Environment.Is64BitOperatingSystem ? "x64" : "x86";

            SetProcessorInformation(data.CustomProperties);
            long memoryInKB = GetMemoryInKB();
            // A zero or failed reading is left out instead of being reported as no memory.
            if (memoryInKB > 0)
            {
                data.CustomProperties["host.memorykb"] = memoryInKB.ToString();
            }

            string serializedAppPools = JsonUtil.SerializeObject(_appManager.GetAppPoolsForReporting());

            data.CustomProperties["AppPools"] = serializedAppPools;
        }

        private static string GetOperatingSystemName(OperatingSystem osInfo, IRegistryWrap registryWrap)
        {

            // Win 8.1 and above don't allow us to get the missing bits that GetVersionEx
            //   would help us retrieve, that GetVersionEx code path
            //   Therefore we need to use the registry (we already require it due to the
            //   framework version, so might as well)

            object productNameRegistryValue = null;

            const string CurrentVersionRegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";

#pragma warning disable CA1031 // allow a general exception, specific exceptions are specified, but the static analysis tool doesn't seem to understand that
            try
            {
                // The ProductName value is preferred over Environment.OSVersion, which can report
                // an older version string on newer Windows.
                productNameRegistryValue = registryWrap.GetValue(CurrentVersionRegKey, "ProductName", null);
            }
            catch (System.IO.IOException e)
            {
                // Can possibly get an exception here if the process doesn't have the
                // correct permissions or if the key has been marked for deletion
                Logger.Warn(e, "Cannot open IIS registry key. Key is marked for deletion. Key:{0}", CurrentVersionRegKey);
            }
            catch (System.Security.SecurityException e)
            {
                Logger.Warn(e, "Cannot open IIS registry key. The user does not have the permissions required to read the registry key. Key:{0}", CurrentVersionRegKey);
            }
#pragma warning restore CA1031 // allow a general exception

            if (productNameRegistryValue != null)
            {
                return productNameRegistryValue.ToString();
            }

            // Used when the value is missing or reading the key threw one of the two exceptions
            // caught here.
            return osInfo.VersionString;
        }

        private static string GetDotnetFrameworkVersion(IRegistryWrap registryWrap)
        {
            return GetMaxFrameworkVersion(GetInstalledDotnetFrameworkVersions(registryWrap));
        }

        private static List<FrameworkVersionData> GetInstalledDotnetFrameworkVersions(IRegistryWrap registryWrap)
        {
            var frameworks = new List<FrameworkVersionData>();

            // only top level ".NET Frameworks" come from here, 
            // any regkey in here that starts with "v" indicates a version key that we MAY be interested in 
            using (var ndpKey = registryWrap.GetKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP"))
            {
                if (ndpKey != null)
                {
                    string[] versions = ndpKey.GetSubKeyNames();
                    for (int i = 0; i < versions.Length; i++)
                    {
                        var ndpVersionKeyName = versions[i];
                        // Only subkeys whose names start with "v" are version keys; other subkeys
                        // under NDP are skipped.
                        if (!ndpVersionKeyName.StartsWith("v"))
                        {
                            continue;
                        }

                        AddFrameworkVersionForKey(frameworks, ndpKey, ndpVersionKeyName);
                    }
                }
            }

            return frameworks;
        }


        private static void AddFrameworkVersionForKey(List<FrameworkVersionData> frameworks, IRegistryKeyWrap key, string versionKeyName)
        {

            // The version key is opened by a name taken from GetSubKeyNames; each profile subkey
            // below it is read only when Install is not "1".
            using (var versionKey = key.OpenSubKey(versionKeyName))
            {
                // some subkeys have a Version value
                string version = (string)versionKey.GetValue("Version", string.Empty);
                string sp = versionKey.GetValue("SP", string.Empty).ToString();
                string install = versionKey.GetValue("Install", string.Empty).ToString();

                if (string.IsNullOrEmpty(version))
                {
                    // With no Version value the key name is used, so "v2.0.50727" becomes
                    // "2.0.50727"; every "v" is removed, not just the leading one.
                    version = versionKeyName.Replace("v", "");
                }

                // A version key marked installed is recorded once and its profile subkeys are
                // skipped, so the same version is not added twice.
                if (install == "1")
                {
                    // if there is a _Install value of 1, it"s installed.
                    AddFrameworkVersion(frameworks, versionKeyName, version, sp);

                    // we need to explicitly not check sub keys with install=1
                    // in the scenario we find some of the later subkeys don't know they are installed.
                    // in the pathological case we don't catch is if there is a subkey without an install=1 value
                    // followed by a sub-sub-key with install=1 where we WANT to check the subkey value...
                    return;
                }

                // now go through it"s subkeys
                string[] subkeys = versionKey.GetSubKeyNames();
                for (int j = 0; j < subkeys.Length; j++)
                {
                    var profileKeyName = subkeys[j];
                    using (var profileKey = versionKey.OpenSubKey(profileKeyName))
                    {
                        // Version and SP are read again per profile, so an older profile's SP can
                        // carry over when a later one has no Version; a profile without Version
                        // fails parsing and is logged, not added.
                        version = (string)profileKey.GetValue("Version", string.Empty);
                        if (!string.IsNullOrEmpty(version))
                        {
                            sp = profileKey.GetValue("SP", string.Empty).ToString();
                        }

                        if (profileKey.GetValue("Install", string.Empty).ToString() == "1")
                        {
                            AddFrameworkVersion(frameworks, versionKeyName, version, sp);
                        }
                    } // profile sub sub key
                } // for each profile
            }
        }

        private static void AddFrameworkVersion(List<FrameworkVersionData> frameworks, string versionKeyName, string versionString, string sp)
        {
            // parse to a version object to see that it's in the form we expect

            if (System.Version.TryParse(versionString, out var version))
            {
                frameworks.Add(new FrameworkVersionData(version, sp));
                return;
            }
            
            Logger.Error("Invalid or Missing .NET Framework Version - versionKeyName: [{0}]  version: [{1}]  sp: [{2}]", versionKeyName, versionString, sp);
        }

        private static string GetMaxFrameworkVersion(List<FrameworkVersionData> frameworks)
        {
            FrameworkVersionData maxVersion = null;
            foreach (var framework in frameworks)
            {
                if (maxVersion == null)
                {
                    maxVersion = framework;
                    continue;
                }

                // Version compares numerically per component, so 4.8 beats 4.7.1 even though
                // string order would disagree; on ties the first entry found stays.
                if (maxVersion.Version < framework.Version)
                {
                    maxVersion = framework;
                }
            }

            // An empty list (no NDP key, no "v" subkeys, or nothing installed) falls back to the
            // CLR version of the running process.
            if (maxVersion == null)
            {
                // uses current app domain
                return Environment.Version.ToString();
            }

            return maxVersion.ToString();
        }

        private static readonly NLog.ILogger Logger = NLogManager.CreateLogger("ServerSupplementalDataHelper");

        private static void SetProcessorInformation(Dictionary<string, object> customProperties)
        {
            // The same 10 second limit is the WMI query timeout and the wait on the task, so a
            // hung query cannot block population for long.
            var wmiWaitTime = new TimeSpan(0, 0, 10);

#pragma warning disable CA1031 // allow a general exception specf 
            string processorName = string.Empty;
            try
            {
                using (var cancellationTokenSource = new CancellationTokenSource())
                {
                    // The processor name comes back through a ref local because a Task has only
                    // one result; it stays empty if the task times out or fails. The task is not
                    // disposed, since disposing one that is still running throws.
                    var task = new Task<uint>(() => GetCoreCountAndProcessorNameWithWMI(wmiWaitTime, ref processorName), cancellationTokenSource.Token);
                    task.Start();
                    // On timeout the task keeps running; cancelling the token does not stop a
                    // task that has already started, and its later result is ignored.
                    if (task.Wait(wmiWaitTime))
                    {
                        // it would be odd that there would be less than 1 core
                        if (task.Result > 0)
                        {
                            customProperties["host.numcores"] = task.Result.ToString();
                        }
                    }
                    else
                    {
                        Logger.Debug(() => "ManagementObjectSearcher/WMI timed out when looking up processor info.");
                        cancellationTokenSource.Cancel();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Error looking up processor information.");
            }
#pragma warning restore CA1031
            // Always set, even as an empty string, unlike host.numcores and host.memorykb, which
            // are omitted when unknown.
            customProperties["processor"] = processorName;

            // Logical processors come from the runtime and need no WMI, so this is reported even
            // when the WMI lookup failed.
            customProperties["host.numlogicalprocessors"] = Environment.ProcessorCount.ToString();
        }

        private static uint GetCoreCountAndProcessorNameWithWMI(TimeSpan wmiWaitTime, ref string processorName)
        {
            uint numberOfCores = 0;
#pragma warning disable CA1031 // allow a general exception specf 
            try
            {
                using (var searcher = new ManagementObjectSearcher("Select * from Win32_Processor"))
                {
                    searcher.Options.ReturnImmediately = false;
                    searcher.Options.Timeout = wmiWaitTime;
                    foreach (var managementObject in searcher.Get())
                    {
                        // Only the first processor's name is kept; on multi-socket hosts the core
                        // counts of all processors are summed.
                        if (string.IsNullOrEmpty(processorName))
                        {
                            processorName = managementObject["Name"].ToString();
                        }

                        // A failure to parse any processor aborts the loop, but cores already
                        // summed are still returned because the catch does not reset the count.
                        numberOfCores += uint.Parse(managementObject["NumberOfCores"].ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Error looking up processor information");
            }
#pragma warning restore CA1031
            return numberOfCores;
        }

        private static long GetMemoryInKB()
        {
            long memoryInKB = 0;
#pragma warning disable CA1031 // allow a general exception specf 
            try
            {
                NativeMethods.GetPhysicallyInstalledSystemMemory(out long totalMemoryInKilobytes);
                memoryInKB = totalMemoryInKilobytes;
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Error looking up host amount of memory");
            }
#pragma warning restore CA1031

            return memoryInKB;
        }
    }
}
