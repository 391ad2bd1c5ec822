using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Telrario.Common.Logs;
using Telrario.Common.Processing;
using Telrario.Common.Utilities;
using Telrario.Common.Wrappers;
using NLog;

namespace Telrario.Common.Telemetry
{
    /// <summary>
    /// Telemetry disclaimer for first startup.
    ///
    /// On first start of the tray app, this job writes a telemetry disclaimer to the console,
    /// if one is available.
    /// </summary>
    public class TelemetryDisclaimerJob : OneTimeBackgroundJob
    {
        private readonly ITelrarioDirectoryProvider _directoryProvider;
        private readonly IFileWrap _fileWrap;
        private readonly IEnvironmentWrap _environmentWrap;
        private readonly IConsoleWrap _consoleWrap;
        private static readonly ILogger Logger = NLogManager.CreateLogger("TelemetryDisclaimerJob");

        public override string Name => "TelemetryDisclaimerJob";

        public TelemetryDisclaimerJob(
            ITelrarioDirectoryProvider directoryProvider,
            IFileWrap fileWrap,
            IEnvironmentWrap environmentWrap,
            IConsoleWrap consoleWrap)
        {
            _directoryProvider = directoryProvider;
            _fileWrap = fileWrap;
            _environmentWrap = environmentWrap;
            _consoleWrap = consoleWrap;
        }

        /// <summary>
        /// Runs once per start and shows the notice only if no marker file is present, so the
        /// notice appears at most once for each data directory.
        /// </summary>
        protected override Task ProcessOnce(CancellationToken cancellationToken, BackgroundJobContext jobContext)
        {
            // Only whether this file exists matters. Its content is never read, so an empty file
            // is enough.
            var markerFilePath = Path.Combine(_directoryProvider.DataDirectory, ".first-startup");

            // The marker is present, so the notice was already handled on an earlier start and
            // nothing is written now.
            if (_fileWrap.Exists(markerFilePath))
            {
                return Task.CompletedTask;
            }

            // The following as a make-shift "touch" for simplicity. Currently, we just need the existence
            // of the file for our logic here (as we want to print the disclaimer only once) and a single
            // write operation is enough.
            TouchFile(markerFilePath);

            // If terminal is available, write telemetry disclaimer to console
            if (IsTerminalAvailable())
            {
                // This is logged before the console write, so the log still holds the notice if
                // the console write throws.
                Logger.Info(
                    @"The Examplecorp .NET agent collects usage data in order to help us improve compatibility and security coverage. "
                    + @"The data is anonymous and does not contain application data. It is collected by Examplecorp and is never shared. "
                    + @"You can opt-out of telemetry by setting the TELRARIO_DOTNET_TELEMETRY_OPTOUT environment variable to '1' or 'true'. "
                    + @"Read more about Examplecorp .NET agent telemetry: https://docs.examplecorp.example/en/-net-telemetry.html");
                try
                {
                    _consoleWrap.WriteLine(
                        @"The Examplecorp .NET agent collects usage data in order to help us improve compatibility and security coverage. "
                        + @"The data is anonymous and does not contain application data. It is collected by Examplecorp and is never shared. "
                        + @"You can opt-out of telemetry by setting the TELRARIO_DOTNET_TELEMETRY_OPTOUT environment variable to '1' or 'true'. "
                        + @"Read more about Examplecorp .NET agent telemetry: https://docs.examplecorp.example/en/-net-telemetry.html");
                }
                catch
                {
                    // Ignore, can happen if process does not have correct rights, etc...
                    // As we mark the file above, we just try to write it once.
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Errors are swallowed. If the write fails, no marker exists and the notice will be tried
        /// again on the next start.
        /// </summary>
        private void TouchFile(string filePath)
        {
            try
            {
                // Write an empty string without a terminating new line.
                _fileWrap.WriteAllText(filePath, string.Empty);
            }
            catch
            {
                // Ignore, not relevant for our use case
            }
        }

        /// <summary>
        /// This is false when there is no interactive desktop session, for example when running as
        /// a service, so no console output is attempted there.
        /// </summary>
        private bool IsTerminalAvailable()
        {
            return _environmentWrap.UserInteractive;
        }
    }
}
