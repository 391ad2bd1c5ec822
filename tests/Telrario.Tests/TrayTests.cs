/*
 * Drives the tray's own classes: the service watcher, AgentState's health and error rules, the
 * status window's grids and buttons, the sortable binding list and the service start command. The
 * constructor creates a fresh temporary folder and points TELRARIO_SCM_DIR and
 * TELRARIO_DATA_DIRECTORY at it. The service status is the DotnetAgentSvc.status file in that
 * folder, which RecordServiceStatus writes. Tests needing the service side build an
 * AgentServicesRegistry container, start its host through WcfTests and open a TrayController
 * against it. Dispose sets both variables to null and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Autofac;
using QuanoBex;
using QuanoBex.FormControls;
using QuanoBex.Model;
using QuanoBex.Model.ServiceCommClient;
using QuanoBex.Util;
using Telrario.AgentServices.Model;
using Telrario.AgentServices.Registries;
using Telrario.AgentServices.Remote;
using Telrario.Common.Autofac;
using Telrario.Common.Utilities;
using Telrario.Common.Wrappers;
using Telrario.RemoteServices.DataContracts;
using Telrario.RemoteServices.DataContracts.Messages;
using Xunit;

namespace Telrario.Tests
{
    /// <summary>
    /// The tray's jobs through its real classes. The service's status comes from the record the
    /// ServiceController stand-in reads (TELRARIO_SCM_DIR), the data directory from
    /// TELRARIO_DATA_DIRECTORY; both point into a fresh temporary directory.
    /// </summary>
    public class TrayTests : IDisposable
    {
        /// <summary>
        /// A new folder per test instance, so status records and failure logs never leak between
        /// tests.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "tray-tests-" + Guid.NewGuid().ToString("N"));
        private readonly TelrarioDirectoryProvider _directoryProvider;

        public TrayTests()
        {
            Directory.CreateDirectory(_dir);
            Environment.SetEnvironmentVariable("TELRARIO_SCM_DIR", _dir);
            Environment.SetEnvironmentVariable("TELRARIO_DATA_DIRECTORY", _dir);
            var environmentWrap = new EnvironmentWrap();
            // Created after both variables point at the folder; every watcher, controller and form
            // in these tests takes this provider.
            _directoryProvider = new TelrarioDirectoryProvider(environmentWrap, new RuntimeUtil(new ProcessWrap(), environmentWrap), null, new DirectoryWrap());
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TELRARIO_SCM_DIR", null);
            Environment.SetEnvironmentVariable("TELRARIO_DATA_DIRECTORY", null);
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Replaces the whole record; the start test reads the service's answer back from its first
        /// line.
        /// </summary>
        private void RecordServiceStatus(string status) => File.WriteAllText(Path.Combine(_dir, "DotnetAgentSvc.status"), status + Environment.NewLine);

        /// <summary>
        /// Polls for up to 5 seconds and fails with "timed out".
        /// </summary>
        private static void WaitFor(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(condition, 5000), "timed out");

        [Fact]
        public void WatcherMapsTheRecordedServiceStatusOntoAgentState()
        {
            var state = new AgentState();
            string failure = null;
            using (var watcher = new TelrarioServiceWatcher(state, _directoryProvider, 50))
            {
                watcher.OnServiceStartFailure += (sender, e) => failure = e.FailureMessage;

                // Recorded names map onto ServiceStatus: Running to Running, StartPending to
                // Starting, StopPending to Stopping, and a missing record to NotInstalled.
                RecordServiceStatus("Running");
                WaitFor(() => state.Service == ServiceStatus.Running);
                RecordServiceStatus("StartPending");
                WaitFor(() => state.Service == ServiceStatus.Starting);
                RecordServiceStatus("StopPending");
                WaitFor(() => state.Service == ServiceStatus.Stopping);
                File.Delete(Path.Combine(_dir, "DotnetAgentSvc.status"));
                WaitFor(() => state.Service == ServiceStatus.NotInstalled);

                // A start failure written within the last minute is reported once the service
                // reads as stopped, without its stack trace.
                File.WriteAllText(Path.Combine(_dir, "LastStartFailure.log"), "Agent could not start." + Environment.NewLine + "   at Agent.Start()");
                // Stopped plus a fresh failure log fires OnServiceStartFailure with the first line
                // only, sets a StartServiceFailure error and deletes the log, as the asserts below
                // check.
                RecordServiceStatus("Stopped");
                WaitFor(() => failure != null);
            }

            Assert.Equal(ServiceStatus.Stopped, state.Service);
            Assert.Equal("Agent could not start.", failure);
            Assert.Equal(CoreErrorType.StartServiceFailure, state.Error.ErrorType);
            Assert.False(File.Exists(Path.Combine(_dir, "LastStartFailure.log")));
        }

        [Fact]
        public void AgentStateTurnsServiceConnectionAndApplicationsIntoHealth()
        {
            var state = new AgentState();
            var raised = TelrarioHealth.Unknown;
            state.OnTelrarioHealthChanged += (sender, e) => raised = e.Health;

            // Stopped gives NotRunning; Running without a connection gives Error; connected with
            // nothing analyzed gives NoApplicationsAnalyzed; IIS apps being analyzed gives
            // Healthy.
            state.Service = ServiceStatus.Stopped;
            Assert.Equal(TelrarioHealth.NotRunning, state.Health);
            state.Service = ServiceStatus.Running;
            Assert.Equal(TelrarioHealth.Error, state.Health);
            state.Connection = new ConnectionStatus(TeamServerStatus.Connected);
            Assert.Equal(TelrarioHealth.NoApplicationsAnalyzed, state.Health);
            state.IISFullAppsBeingAnalyzed = true;
            Assert.Equal(TelrarioHealth.Healthy, state.Health);
            Assert.Equal(TelrarioApplicationStatus.Analyzing, state.IISFullAppStatus);
            // A sensor that runs and then stops takes health back to NoApplicationsAnalyzed even
            // though IIS apps were flagged.
            state.ServiceSensorStatus = SensorStatus.Running;
            state.ServiceSensorStatus = SensorStatus.Stopped;
            Assert.Equal(TelrarioHealth.NoApplicationsAnalyzed, state.Health);
            // NotInstalled counts as an error, and the last raised health event carries it.
            state.Service = ServiceStatus.NotInstalled;
            Assert.Equal(TelrarioHealth.Error, state.Health);
            Assert.Equal(TelrarioHealth.Error, raised);
        }

        [Fact]
        public void AgentStateTakesANewErrorThatDiffersInTypeOrMessage()
        {
            var state = new AgentState();
            var raised = new List<string>();
            state.OnCoreErrorChanged += (sender, e) => raised.Add(e.Error.ErrorType + ":" + e.Error.Message);

            // Only the first three assignments raise; the fourth matches the current error in both
            // type and message and is ignored.
            state.Error = new CoreError("first", CoreErrorType.Generic);
            state.Error = new CoreError("second", CoreErrorType.Generic);
            state.Error = new CoreError("second", CoreErrorType.AgentDisabled);
            state.Error = new CoreError("second", CoreErrorType.AgentDisabled);

            Assert.Equal(new[] { "Generic:first", "Generic:second", "AgentDisabled:second" }, raised);
            Assert.Equal(CoreErrorType.AgentDisabled, state.Error.ErrorType);
        }

        [Fact]
        public void ApplicationGridsShowReplacedAndAddedApplicationsWithTheirCounts()
        {
            // Disposed last, after the host is cancelled and the form, controller and container
            // are closed.
            using (new WcfTests()) // a free tray port, restored afterwards
            using (var container = new ContainerBuilder().WithTelrarioConventions().AddRegistry<AgentServicesRegistry>().Build())
            using (var cancellation = new CancellationTokenSource())
            using (var controller = new TrayController(_directoryProvider))
            {
                var service = container.Resolve<IRemoteTrayController>();
                // An application is known by its path, which RemoveApplication uses below; express
                // puts it in the IIS Express grid.
                ApplicationDefinition Add(string name, bool express = false)
                {
                    var application = new ApplicationDefinition(@"C:\inetpub\" + name + @"\") { AppName = name, IsIisExpress = express };
                    service.AddApplication(application);
                    return application;
                }
                var shop = Add("shop");
                Add("blog");
                var site = Add("site", true);
                Add("docs", true);
                // With IIS Express present, the form shows an express grid beside the full IIS
                // one.
                controller.HostState.IISExpressPresent = true;
                // The applications are added before the host starts, so the first poll already
                // carries all four.
                WcfTests.StartHost(container, cancellation.Token);
                using (var form = new TelrarioStatusForm(controller, _directoryProvider, new OpenLinkHandler()))
                {
                    var grids = form.Controls.Find("dgvApplications", true).Cast<DataGridView>().ToList();
                    // The grid whose parent is an ApplicationGrid holds the full IIS applications,
                    // the other the express ones; each row renders as name:UrlsAnalyzed, joined in
                    // grid order.
                    string Shown(bool express) => string.Join(",", grids.Single(grid => (grid.Parent is ApplicationGrid) != express).Rows.Cast<DataGridViewRow>()
                        .Select(row => (TrayApplication)row.DataBoundItem).Select(application => application.ApplicationName + ":" + application.UrlsAnalyzed));
                    // Pumps the message loop while waiting so queued form updates reach the grids;
                    // a time-out reports both grids' contents.
                    void Await(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(() =>
                    {
                        Application.DoEvents();
                        return condition();
                    }, 15000), "grids show " + Shown(false) + " and " + Shown(true));

                    // Full IIS rows come out sorted by name; express rows keep the order added.
                    Await(() => Shown(false) == "blog:0,shop:0" && Shown(true) == "site:0,docs:0");

                    // As many applications as shown, one of them replaced by another.
                    service.RemoveApplication(@"C:\inetpub\blog\");
                    Add("wiki");
                    service.RemoveApplication(@"C:\inetpub\docs\");
                    Add("home", true);
                    Await(() => Shown(false) == "shop:0,wiki:0" && Shown(true) == "site:0,home:0");

                    // A shown application counts requests in the same poll that brings a new one.
                    shop.AppUpdate.SetRequestCount(5);
                    site.AppUpdate.SetRequestCount(7);
                    Add("news");
                    Add("mail", true);
                    // Waits only for the new rows to appear, then checks that the counts arrived
                    // in that same update.
                    Await(() => Shown(false).StartsWith("news") && Shown(true).EndsWith("mail:0"));
                    Assert.Equal("news:0,shop:5,wiki:0", Shown(false));
                    Assert.Equal("site:7,home:0,mail:0", Shown(true));
                }
                // Stops the host before the usings dispose the form's sources.
                cancellation.Cancel();
            }
        }

        [Fact]
        public void DisposedStatusWindowLeavesNoHandlerOnTheControllerEvents()
        {
            // Reads an event's private field of the same name by reflection and counts its
            // handlers; a null field means none.
            int Handlers(object source, string name) => ((Delegate)source.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(source))?.GetInvocationList().Length ?? 0;
            using (var controller = new TrayController(_directoryProvider))
            {
                controller.HostState.IISExpressPresent = true;
                // Created and disposed without being shown; disposal alone must detach every
                // handler the form added.
                new TelrarioStatusForm(controller, _directoryProvider, new OpenLinkHandler()).Dispose();

                Assert.Equal(0, Handlers(controller.MsgController, nameof(MessageController.OnReceivedAppPools)));
                Assert.Equal(0, Handlers(controller.MsgController, nameof(MessageController.OnReceivedExpressApplications)));
                Assert.Equal(0, Handlers(controller.AgentState, nameof(AgentState.OnServiceStatusChanged)));
                Assert.Equal(0, Handlers(controller.AgentState, nameof(AgentState.OnIISExpressAppStatusChanged)));
                Assert.Equal(0, Handlers(controller.MsgController, nameof(MessageController.OnConfigSettingsReceived)));
            }
        }

        [Fact]
        public void GridSortsItsBindingListByTheChosenColumn()
        {
            // AppCount follows the number of applications: b has 1, c 3, a 2.
            var pools = new SortableBindingList<TrayAppPool>
            {
                new TrayAppPool { Name = "b", Applications = new[] { "x" } },
                new TrayAppPool { Name = "c", Applications = new[] { "x", "y", "z" } },
                new TrayAppPool { Name = "a", Applications = new[] { "x", "y" } },
            };
            using (var form = new Form())
            {
                var grid = new DataGridView { AutoGenerateColumns = false };
                grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = nameof(TrayAppPool.Name) });
                grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = nameof(TrayAppPool.AppCount) });
                form.Controls.Add(grid);
                grid.DataSource = pools;
                form.CreateControl();

                // Sorting reorders the bound list itself, not only the rows: by AppCount
                // descending that is c, a, b.
                grid.Sort(grid.Columns[1], ListSortDirection.Descending);
                Assert.Equal(new[] { "c", "a", "b" }, pools.Select(p => p.Name));
                Assert.Equal("c", grid.Rows[0].Cells[0].Value);

                // By Name ascending gives a, b, c, and the grid reports its sort order as
                // Ascending.
                grid.Sort(grid.Columns[0], ListSortDirection.Ascending);
                Assert.Equal(new[] { "a", "b", "c" }, pools.Select(p => p.Name));
                Assert.Equal(SortOrder.Ascending, grid.SortOrder);
            }
        }

        [Fact]
        public void StartAgentServiceStartsTheServiceBesideTheTray()
        {
            // The tray's assembly is loaded from this folder, where the build puts the service too.
            var service = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DotnetAgentService.exe");
            Assert.True(File.Exists(service), "a missing service would end in a message box");
            // Puts the service's config, logs and event log into the temporary folder and turns
            // its telemetry off.
            var environment = new Dictionary<string, string>
            {
                { "TELRARIO_CONFIG_PATH", Path.Combine(_dir, "telrario_security.yaml") },
                { "TELRARIO_LOGS_DIRECTORY", Path.Combine(_dir, "logs") },
                { "MONO_EVENTLOG_TYPE", "local:" + Path.Combine(_dir, "eventlog") },
                { "TELRARIO_AGENT_TELEMETRY_OPTOUT", "true" },
            };
            // Saves each variable's earlier value, restored in finally.
            var saved = environment.Keys.ToDictionary(name => name, Environment.GetEnvironmentVariable);
            // A minimal config with enable set to false.
            File.WriteAllText(environment["TELRARIO_CONFIG_PATH"], "enable: false\n");
            // Starting from Stopped means a Running record below can only come from this start.
            RecordServiceStatus("Stopped");
            try
            {
                foreach (var variable in environment)
                {
                    Environment.SetEnvironmentVariable(variable.Key, variable.Value);
                }

                // The record is read right after with no wait, so this call has to return only
                // once the service has recorded Running.
                TrayServiceControl.StartAgentService();

                Assert.Equal("Running", File.ReadLines(Path.Combine(_dir, "DotnetAgentSvc.status")).First());
            }
            finally
            {
                // Stops the service through its own stop command under mono even when the assert
                // failed, so no service outlives the test.
                using (var stop = Process.Start(new ProcessStartInfo("mono", $"\"{service}\" stop") { UseShellExecute = false }))
                {
                    stop.WaitForExit();
                }
                foreach (var variable in saved)
                {
                    Environment.SetEnvironmentVariable(variable.Key, variable.Value);
                }
            }
        }

        [Fact]
        public void ConfigButtonIsEnabledWhenTheWindowIsMadeAfterTheFirstPoll()
        {
            using (new WcfTests()) // a free tray port, restored afterwards
            using (var container = new ContainerBuilder().WithTelrarioConventions().AddRegistry<AgentServicesRegistry>().Build())
            using (var cancellation = new CancellationTokenSource())
            using (var controller = new TrayController(_directoryProvider))
            {
                WcfTests.StartHost(container, cancellation.Token);
                // The window is created only after the controller's pipe has connected.
                Assert.True(SpinWait.SpinUntil(() => controller.MsgController.PipeConnected, 15000), "never connected");
                using (var form = new TelrarioStatusForm(controller, _directoryProvider, new OpenLinkHandler()))
                {
                    var button = form.Controls.Find("btnConfig", true).Single();
                    // Pumps messages until the config button becomes enabled, within 5 seconds.
                    WaitFor(() =>
                    {
                        Application.DoEvents();
                        return button.Enabled;
                    });
                }
                cancellation.Cancel();
            }
        }

        [Fact]
        public void StatusWindowShowsTheServiceIsNotInstalled()
        {
            // No status record is written, so the service reads as not installed.
            using (var controller = new TrayController(_directoryProvider))
            using (var form = new TelrarioStatusForm(controller, _directoryProvider, new OpenLinkHandler()))
            {
                var header = form.Controls.Find("labelStatusHeader", true).Single();
                // The header shows the not-installed text, yet the application grid and the app
                // pool panel are still created.
                Assert.Equal(QuanoBexResources.ActionNotInstalledHeader, header.Text);
                Assert.NotNull(form.Controls.Find("ApplicationGrid", true).SingleOrDefault());
                Assert.NotNull(form.Controls.Find("AppPoolPanel", true).SingleOrDefault());
            }
        }
    }
}
