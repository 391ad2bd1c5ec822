/*
 * Runs the agent service's IIS discovery against a fabricated IIS. The constructor builds a
 * temporary windir with site folders and an applicationHost.config, points windir at it, points
 * the API URL at a loopback address and sets IIS major version 10 under HKLM. Tests build the
 * service container as the service does, start ServiceManager for Windows 10, and compare what
 * IServiceData and the tray service IRemoteTrayService report; some rewrite the config file and
 * poll until the change shows. Dispose disposes the containers, restores the environment and
 * registry value and deletes the directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Autofac;
using Microsoft.Win32;
using Telrario.AgentServices;
using Telrario.AgentServices.AppManager;
using Telrario.AgentServices.Model;
using Telrario.AgentServices.Registries;
using Telrario.Common.Autofac;
using Telrario.RemoteServices;
using Telrario.RemoteServices.DataContracts;
using Xunit;

namespace Telrario.Tests
{
    /// <summary>
    /// IIS discovery from an applicationHost.config under a temporary %windir%, with IIS 10 in the
    /// registry. Sets process environment variables and a machine registry value, restored after.
    /// </summary>
    [Collection("Process environment")]
    public class IisTests : IDisposable
    {
        /// <summary>
        /// Registry.GetValue and SetValue take the full key name, hive included.
        /// </summary>
        private const string InetStpKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\InetStp";

        private readonly string _windir = Path.Combine(Path.GetTempPath(), "telrario-iis-" + Guid.NewGuid().ToString("N"));
        private readonly Dictionary<string, string> _savedEnvironment = new Dictionary<string, string>();
        /// <summary>
        /// Null when the value, or the key, did not exist before the test; Dispose then deletes the
        /// value instead of restoring it.
        /// </summary>
        private readonly object _savedMajorVersion;
        private readonly List<IContainer> _containers = new List<IContainer>();
        /// <summary>
        /// Cancelled in each test's finally block, before the service is stopped.
        /// </summary>
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();

        public IisTests()
        {
            // applicationHost.config is placed under System32\inetsrv\config below the fake
            // windir; the inetpub folders are the sites' physical paths.
            Directory.CreateDirectory(Path.Combine(_windir, "System32", "inetsrv", "config"));
            foreach (var folder in new[] { "shop", "api", "legacy", "admin" })
            {
                Directory.CreateDirectory(Path.Combine(_windir, "inetpub", folder));
            }

            SetEnvironment("windir", _windir);
            SetEnvironment("TELRARIO__API__URL", "http://127.0.0.1:9/");
            _savedMajorVersion = Registry.GetValue(InetStpKey, "MajorVersion", null);
            // SetValue creates the InetStp key if it is missing; writing under HKLM needs rights
            // to that hive.
            Registry.SetValue(InetStpKey, "MajorVersion", 10, RegistryValueKind.DWord);
            WriteApplicationHostConfig();
        }

        [Fact]
        public void TheServiceFindsIisApplicationsAndPoolsAndPicksUpAnAddedApplication()
        {
            // LegacyPool matches Legacy*, so the Legacy site's root application, which runs in
            // that pool, is expected to be left out of the analyzed applications.
            SetEnvironment("TELRARIO__AGENT__DOTNET__APP_POOL_DENYLIST", "Legacy*");
            var container = BuildServiceContainer();
            var serviceManager = container.Resolve<ServiceManager>();
            var serviceData = container.Resolve<IServiceData>();
            var tray = container.Resolve<IRemoteTrayService>();

            serviceManager.Start(new OperatingSystem(PlatformID.Win32NT, new Version(10, 0)), _stop.Token);
            try
            {
                // Ordinal order puts "Shop" before "api" because capitals sort before lower case.
                Assert.Equal(new[] { "Shop", "api" }, serviceData.IISFullServer.Applications.Select(a => a.AppName).OrderBy(n => n, StringComparer.Ordinal));
                var shopPool = serviceData.AppPools["ShopPool"];
                // ShopPool has enable32BitAppOnWin64 set, so X64 is false; Classic mode means the
                // pipeline is not integrated.
                Assert.Equal(("v4.0", false, false, "NetworkService", AppPoolStatus.None), (shopPool.CLRVersion, shopPool.X64, shopPool.IntegratedPipelineMode, shopPool.Identity, shopPool.Status));
                Assert.Equal(AppPoolStatus.Denylisted, serviceData.AppPools["LegacyPool"].Status);
                Assert.Equal(new[] { "Shop", "api" }, tray.GetApplications().Select(a => a.ApplicationName).OrderBy(n => n, StringComparer.Ordinal));
                // Each entry reads name, CLR version, pipeline mode, identity, status and
                // applications. LegacyPool takes v4.0 and ApplicationPoolIdentity from
                // applicationPoolDefaults and is expected to be x64 with an integrated pipeline.
                // It still lists Legacy even though it is denylisted.
                Assert.Equal(new[] { "LegacyPool 4.0 (x64) IPM AppPoolIdentity Denylisted Legacy", "ShopPool 4.0 (x32) CPM NetworkService None Shop,api" }, DescribePools(tray));

                // /admin belongs to the Legacy site but runs in ShopPool, so it is analyzed and is
                // expected under ShopPool.
                WriteApplicationHostConfig(@"<application path=""/admin"" applicationPool=""ShopPool""><virtualDirectory path=""/"" physicalPath=""" + Path.Combine(_windir, "inetpub", "admin") + @""" /></application>");
                // The service picks up the rewrite on its own schedule, so the test polls the tray
                // for up to 20 seconds.
                var deadline = DateTime.UtcNow.AddSeconds(20);
                while (DateTime.UtcNow < deadline && !DescribePools(tray).Contains("ShopPool 4.0 (x32) CPM NetworkService None Shop,admin,api"))
                {
                    Thread.Sleep(50);
                }

                Assert.Equal(new[] { "Shop", "admin", "api" }, serviceData.IISFullServer.Applications.Select(a => a.AppName).OrderBy(n => n, StringComparer.Ordinal));
                Assert.Equal(new[] { "Shop", "admin", "api" }, tray.GetApplications().Select(a => a.ApplicationName).OrderBy(n => n, StringComparer.Ordinal));
                Assert.Contains("ShopPool 4.0 (x32) CPM NetworkService None Shop,admin,api", DescribePools(tray));
            }
            finally
            {
                // Cancel first, then Stop, then Dispose.
                _stop.Cancel();
                serviceManager.Stop();
                serviceManager.Dispose();
            }
        }

        [Fact]
        public void AnApplicationRemovedFromTheConfigurationLeavesTheServiceAndTheTray()
        {
            // Starts with admin added and no pool denylist, so four applications: Shop, api,
            // Legacy and admin.
            WriteApplicationHostConfig(@"<application path=""/admin"" applicationPool=""ShopPool""><virtualDirectory path=""/"" physicalPath=""" + Path.Combine(_windir, "inetpub", "admin") + @""" /></application>");
            var container = BuildServiceContainer();
            var serviceManager = container.Resolve<ServiceManager>();
            var tray = container.Resolve<IRemoteTrayService>();

            serviceManager.Start(new OperatingSystem(PlatformID.Win32NT, new Version(10, 0)), _stop.Token);
            try
            {
                // The same collection is checked later, so the test expects it to be updated in
                // place rather than replaced.
                var apps = container.Resolve<IServiceData>().IISFullServer.Applications;
                // Kept to check with Assert.Same below that a reload leaves an unchanged
                // application as the same object.
                var shop = apps.Single(a => a.AppName == "Shop");
                Assert.Equal(4, tray.GetApplications().Count);

                // A write caught half way removes nothing.
                WriteConfigFile("<configuration><system.applicationHost>");
                // Gives the service two seconds to read the truncated file before checking that
                // nothing was removed.
                Thread.Sleep(2000);
                Assert.Equal(4, apps.Count());

                // The full file without admin; the test polls until the tray shows three
                // applications or fewer.
                WriteApplicationHostConfig();
                var deadline = DateTime.UtcNow.AddSeconds(20);
                while (DateTime.UtcNow < deadline && tray.GetApplications().Count > 3)
                {
                    Thread.Sleep(50);
                }

                Assert.Equal(new[] { "Legacy", "Shop", "api" }, apps.Select(a => a.AppName).OrderBy(n => n, StringComparer.Ordinal));
                Assert.Equal(new[] { "Legacy", "Shop", "api" }, tray.GetApplications().Select(a => a.ApplicationName).OrderBy(n => n, StringComparer.Ordinal));
                Assert.Same(shop, apps.Single(a => a.AppName == "Shop"));
            }
            finally
            {
                _stop.Cancel();
                serviceManager.Stop();
                serviceManager.Dispose();
            }
        }

        [Fact]
        public void AnUnreadableConfigurationAtStartLeavesIisEmptyUntilItIsMended()
        {
            // Written directly, without WriteConfigFile's retries, because no service is running
            // yet that could be reading it.
            File.WriteAllText(ConfigFile, "<configuration><system.applicationHost>");
            var container = BuildServiceContainer();
            var serviceManager = container.Resolve<ServiceManager>();
            var tray = container.Resolve<IRemoteTrayService>();

            serviceManager.Start(new OperatingSystem(PlatformID.Win32NT, new Version(10, 0)), _stop.Token);
            try
            {
                // An unreadable file at start is expected to leave the service running, with no
                // applications and no pools.
                Assert.Equal(ServiceManagerStatus.Running, serviceManager.Status);
                Assert.Empty(tray.GetApplications());
                Assert.Empty(tray.GetApplicationPools());

                WriteApplicationHostConfig();
                var deadline = DateTime.UtcNow.AddSeconds(20);
                while (DateTime.UtcNow < deadline && (tray.GetApplicationPools().Count < 2 || tray.GetApplications().Count < 3))
                {
                    Thread.Sleep(50);
                }

                Assert.Equal(new[] { "Legacy", "Shop", "api" }, tray.GetApplications().Select(a => a.ApplicationName).OrderBy(n => n, StringComparer.Ordinal));
                Assert.Equal(2, tray.GetApplicationPools().Count);
            }
            finally
            {
                _stop.Cancel();
                serviceManager.Stop();
                serviceManager.Dispose();
            }
        }

        /// <summary>
        /// A non-empty allowlist wins over its denylist; names match without regard to case and
        /// with '*' as a wildcard. Pools keep their applications in the tray view either way.
        /// </summary>
        [Theory]
        [InlineData("", "", "", "", "Legacy,Shop,api", "LegacyPool None,ShopPool None")]
        [InlineData("Legacy*", "legacy*", "", "", "Legacy", "LegacyPool None,ShopPool BlockedByAllowlist")]
        [InlineData("", "", "API", "", "Legacy,Shop", "LegacyPool None,ShopPool None")]
        [InlineData("", "", "Shop", "shop,Leg*", "Legacy,Shop", "LegacyPool None,ShopPool None")]
        public void AllowAndDenyListsDecideWhichApplicationsAreAnalyzed(string poolDeny, string poolAllow, string appDeny, string appAllow, string expectedApps, string expectedPools)
        {
            // With no pool lists set, both pools are expected to show status None. Row two puts
            // LegacyPool on both pool lists; the allowlist wins, so ShopPool is BlockedByAllowlist
            // and only Legacy is analyzed. Row four's application allowlist, shop and Leg*, lets
            // Shop and Legacy through and leaves out api.
            SetEnvironment("TELRARIO__AGENT__DOTNET__APP_POOL_DENYLIST", poolDeny);
            SetEnvironment("TELRARIO__AGENT__DOTNET__APP_POOL_ALLOWLIST", poolAllow);
            SetEnvironment("TELRARIO__AGENT__DOTNET__APPLICATION_DENYLIST", appDeny);
            SetEnvironment("TELRARIO__AGENT__DOTNET__APPLICATION_ALLOWLIST", appAllow);
            // The helper is called directly, without starting ServiceManager.
            var helper = BuildServiceContainer().Resolve<IIIS7ServerManagerHelper>();
            var apps = new ApplicationCollection();

            helper.DetectApplicationsOnIIS(apps);
            var pools = helper.GetAppPoolsForTray(apps);

            Assert.Equal(expectedApps, string.Join(",", apps.Select(a => a.AppName).OrderBy(n => n, StringComparer.Ordinal)));
            Assert.Equal(expectedPools, string.Join(",", pools.Select(p => p.Name + " " + p.Status).OrderBy(n => n, StringComparer.Ordinal)));
            // AppCount counts every application in the pool's configuration whatever the filters
            // decide: ShopPool stays at 2, for Shop and api, even when api is denied or the pool
            // is blocked.
            Assert.All(pools, p => Assert.Equal(p.Name == "ShopPool" ? 2 : 1, p.AppCount));
        }

        public void Dispose()
        {
            foreach (var container in _containers)
            {
                container.Dispose();
            }

            foreach (var saved in _savedEnvironment)
            {
                Environment.SetEnvironmentVariable(saved.Key, saved.Value);
            }

            if (_savedMajorVersion == null)
            {
                // Opened writable; key?. covers a missing key, and DeleteValue with false does not
                // throw when the value is absent.
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp", true))
                {
                    key?.DeleteValue("MajorVersion", false);
                }
            }
            else
            {
                Registry.SetValue(InetStpKey, "MajorVersion", _savedMajorVersion);
            }

            Directory.Delete(_windir, true);
        }

        /// <summary>
        /// Two sites, three applications (api takes the pool from applicationDefaults) and two
        /// pools, LegacyPool with IIS's defaults.
        /// </summary>
        private void WriteApplicationHostConfig(string extraApplication = "")
        {
            // extraApplication is inserted inside the Legacy site.
            var inetpub = Path.Combine(_windir, "inetpub");
            WriteConfigFile($@"<?xml version=""1.0"" encoding=""UTF-8""?>
<configuration>
  <system.applicationHost>
    <applicationPools>
      <add name=""ShopPool"" managedRuntimeVersion=""v4.0"" managedPipelineMode=""Classic"" enable32BitAppOnWin64=""true"">
        <processModel identityType=""NetworkService"" />
      </add>
      <add name=""LegacyPool"" />
      <applicationPoolDefaults managedRuntimeVersion=""v4.0"">
        <processModel identityType=""ApplicationPoolIdentity"" />
      </applicationPoolDefaults>
    </applicationPools>
    <sites>
      <site name=""Shop"" id=""1"">
        <application path=""/"" applicationPool=""ShopPool"">
          <virtualDirectory path=""/"" physicalPath=""{Path.Combine(inetpub, "shop")}"" />
        </application>
        <application path=""/api"">
          <virtualDirectory path=""/"" physicalPath=""{Path.Combine(inetpub, "api")}"" />
        </application>
      </site>
      <site name=""Legacy"" id=""2"">
        <application path=""/"" applicationPool=""LegacyPool"">
          <virtualDirectory path=""/"" physicalPath=""{Path.Combine(inetpub, "legacy")}"" />
        </application>
        {extraApplication}
      </site>
      <applicationDefaults applicationPool=""ShopPool"" />
    </sites>
  </system.applicationHost>
</configuration>");
        }

        /// <summary>
        /// The service may be reading the file (Mono keeps readers and writers apart in a process).
        /// </summary>
        private void WriteConfigFile(string text)
        {
            // Attempts 0 to 19 swallow an IOException and wait 50 ms; attempt 20 lets it
            // propagate, so a write gives up after about a second.
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    File.WriteAllText(ConfigFile, text);
                    return;
                }
                catch (IOException) when (attempt < 20)
                {
                    Thread.Sleep(50);
                }
            }
        }

        private string ConfigFile => Path.Combine(_windir, "System32", "inetsrv", "config", "applicationHost.config");

        private static string[] DescribePools(IRemoteTrayService tray)
        {
            // Application names are sorted ordinally inside each entry; the entries are then
            // sorted, which puts LegacyPool before ShopPool.
            return tray.GetApplicationPools()
                .Select(p => $"{p.Name} {p.ClrVersion} {p.PipelineMode} {p.Identity} {p.PoolStatus} {string.Join(",", p.Applications.OrderBy(n => n, StringComparer.Ordinal))}")
                .OrderBy(d => d)
                .ToArray();
        }

        /// <summary>
        /// The container as ServiceManagerBuilder builds it.
        /// </summary>
        private IContainer BuildServiceContainer()
        {
            var container = new ContainerBuilder().WithTelrarioConventions().AddRegistry<AgentServicesRegistry>().Build();
            // Tracked so Dispose disposes it after the test.
            _containers.Add(container);
            return container;
        }

        private void SetEnvironment(string name, string value)
        {
            // Only the first call for a name saves, so Dispose restores the value from before the
            // test.
            if (!_savedEnvironment.ContainsKey(name))
            {
                _savedEnvironment[name] = Environment.GetEnvironmentVariable(name);
            }

            Environment.SetEnvironmentVariable(name, value);
        }
    }
}
