/*
 * Wraps a FileSystemWatcher it creates and owns, passing its path, filter, notify filter, event
 * switch and its Changed, Created and Renamed events straight through; Dispose releases the
 * watcher.
 */
namespace Telrario.Common.Wrappers
{
    using System.IO;

    public class FileWatcherWrap : IFileWatcherWrap
    {
        private readonly FileSystemWatcher _watcher = new FileSystemWatcher();

        /// <summary>
        /// Set Path before turning this on; enabling a watcher without a valid directory makes
        /// FileSystemWatcher throw.
        /// </summary>
        public bool EnableRaisingEvents
        {
            get => _watcher.EnableRaisingEvents;
            set => _watcher.EnableRaisingEvents = value;
        }

        public string Filter
        {
            get => _watcher.Filter;
            set => _watcher.Filter = value;
        }

        public NotifyFilters NotifyFilter
        {
            get => _watcher.NotifyFilter;
            set => _watcher.NotifyFilter = value;
        }

        /// <summary>
        /// Setting a directory that does not exist throws ArgumentException.
        /// </summary>
        public string Path
        {
            get => _watcher.Path;
            set => _watcher.Path = value;
        }

        /// <summary>
        /// Handlers attach to the inner watcher itself, so they run on its thread-pool threads, not
        /// the caller's thread.
        /// </summary>
        public event FileSystemEventHandler Changed
        {
            add => _watcher.Changed += value;
            remove => _watcher.Changed -= value;
        }

        public event FileSystemEventHandler Created
        {
            add => _watcher.Created += value;
            remove => _watcher.Created -= value;
        }

        public event RenamedEventHandler Renamed
        {
            add => _watcher.Renamed += value;
            remove => _watcher.Renamed -= value;
        }

        public void Dispose() => _watcher.Dispose();
    }
}
