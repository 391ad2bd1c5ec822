/*
 * Disposable abstraction mirroring FileSystemWatcher's path, filter and event-switch members, with
 * Changed, Created and Renamed events but no Deleted counterpart.
 */
namespace Telrario.Common.Wrappers
{
    using System;
    using System.IO;

    public interface IFileWatcherWrap : IDisposable
    {
        bool EnableRaisingEvents { get; set; }

        string Filter { get; set; }

        NotifyFilters NotifyFilter { get; set; }

        string Path { get; set; }

        event FileSystemEventHandler Changed;

        event FileSystemEventHandler Created;

        event RenamedEventHandler Renamed;
    }
}
