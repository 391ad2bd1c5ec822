/*
 * Raises PotentialAppListChange whenever IIS's applicationHost.config changes on disk. It does
 * this with a FileSystemWatcher on the config directory, filtered to that file name. Start must be
 * called to begin watching; if the file is absent it only logs an error and creates no watcher.
 * Dispose unhooks and releases the watcher, and further calls do nothing.
 */
using System;
using System.IO;
using Telrario.Common.Logs;
using NLog;

namespace Telrario.AgentServices.AppManager
{
    /// <inheritdoc cref="IAppListWatcher"/>
    internal class FileBasedAppListWatcher : IDisposable, IAppListWatcher
    {
        private static readonly ILogger Logger = NLogManager.CreateLogger("FileBasedAppListWatcher");

        /// <summary>
        /// Used both to build the config path and as the watcher filter, so only changes to this
        /// file name raise events.
        /// </summary>
        private const string FileName = "applicationHost.config";

        /// <inheritdoc />
        public event EventHandler PotentialAppListChange;

        private FileSystemWatcher _iisConfigFileWatcher;

        /// <summary>
        /// Set after the first disposal so that later calls to Dispose(bool) return at once.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// IIS's configuration file, which ServerManagerFactory reads. The config directory is
        /// derived from the Windows folder named by %windir%, for example C:\Windows gives
        /// C:\Windows\System32\inetsrv\config\ (elsewhere, such as under Mono, set windir).
        /// </summary>
        internal static string IisConfigFile =>
            Path.Combine(Environment.GetEnvironmentVariable("windir") ?? string.Empty, "System32", "inetsrv", "config", FileName);

        /// <inheritdoc />
        public void Start()
        {
            var iisConfigFile = IisConfigFile;
            var iisConfigDir = Path.GetDirectoryName(iisConfigFile);
            if (File.Exists(iisConfigFile))
            {
                // FileSystemWatcher observes a directory, so the Filter narrows it to the single
                // config file.
                _iisConfigFileWatcher = new FileSystemWatcher(iisConfigDir)
                {
                    Filter = FileName
                };
                // Only Changed is handled; creating, deleting or renaming the file raises no
                // event.
                _iisConfigFileWatcher.Changed += IisConfigChanged;
                _iisConfigFileWatcher.EnableRaisingEvents = true;
            }
            else
            {
                Logger.Error("DotnetAgentSvc using FileBasedAppListWatcher but file does not exist: " + iisConfigFile);
            }
        }

        private void IisConfigChanged(object sender, FileSystemEventArgs args)
        {
            try
            {
                // The sender is this watcher and the event args are null. Exceptions from
                // subscribers are logged here rather than propagating out of the watcher's
                // callback.
                PotentialAppListChange?.Invoke(this, null);
            }
            catch (Exception e)
            {
                Logger.Warn(e, "An exception was handled while reacting to IIS configuration changes. Newly "
                                   + "configured applications may not be updated.");
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The actual dispose method
        /// </summary>
        ///
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;

            if (disposing)
            {
                if (_iisConfigFileWatcher != null)
                {
                    _iisConfigFileWatcher.Changed -= IisConfigChanged;
                    _iisConfigFileWatcher.Dispose();
                    // Cleared so a later dispose path never touches the released watcher.
                    _iisConfigFileWatcher = null;
                }
            }

            _disposed = true;
        }
    }
}
