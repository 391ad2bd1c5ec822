// Part of the Topshelf stand-in (see HostFactory.cs): runs the service in this process, or starts
// and stops a background copy, keeping the status record (StatusRecord) up to date.
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace Topshelf
{
    internal class ConsoleHost
    {
        private static readonly TimeSpan WaitLimit = TimeSpan.FromSeconds(30);

        private readonly HostConfigurator _configurator;
        private readonly StatusRecord _record;
        private readonly int _processId = Process.GetCurrentProcess().Id;

        public ConsoleHost(HostConfigurator configurator)
        {
            _configurator = configurator;
            _record = new StatusRecord(configurator.Settings.ServiceName);
        }

        private string Name => _configurator.Settings.ServiceName;

        public TopshelfExitCode Run()
        {
            var stopRequested = new ManualResetEvent(false);
            var stopped = false;
            Console.CancelKeyPress += (_, e) =>
            {
                e.Cancel = true;
                stopRequested.Set();
            };
            WatchSignal("SIGINT", stopRequested);
            WatchSignal("SIGTERM", stopRequested);
            // The service may end the process itself (Environment.Exit); the record then says so.
            AppDomain.CurrentDomain.ProcessExit += (_, __) =>
            {
                if (!stopped)
                {
                    _record.Write(StatusRecord.Stopped, _processId);
                }
            };

            _record.Write(StatusRecord.StartPending, _processId);
            try
            {
                _configurator.ServiceControl.Construct(_configurator.Settings);
                _configurator.ServiceControl.Start();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"The {Name} service failed to start: {ex}");
                stopped = true;
                _record.Write(StatusRecord.Stopped, _processId);
                return TopshelfExitCode.AbnormalExit;
            }

            _record.Write(StatusRecord.Running, _processId);
            Console.WriteLine($"The {Name} service is running. Press Ctrl+C to stop it.");
            stopRequested.WaitOne();

            _record.Write(StatusRecord.StopPending, _processId);
            try
            {
                _configurator.ServiceControl.Stop();
                return TopshelfExitCode.Ok;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"The {Name} service failed to stop: {ex}");
                return TopshelfExitCode.AbnormalExit;
            }
            finally
            {
                stopped = true;
                _record.Write(StatusRecord.Stopped, _processId);
            }
        }

        /// <summary>
        /// Topshelf's start command asks the Windows service control manager to start the installed
        /// service. This stub instead launches a detached copy of this program with run. It counts
        /// the start as successful when, within 30 seconds, the status record names that process as
        /// Running.
        /// </summary>
        public TopshelfExitCode StartInBackground()
        {
            var (status, recordedId) = _record.Read();
            if (status != null && status != StatusRecord.Stopped && IsAlive(recordedId))
            {
                Console.Error.WriteLine($"The {Name} service is already running (process {recordedId}).");
                return TopshelfExitCode.ServiceAlreadyRunning;
            }

            var process = Process.Start(BackgroundStartInfo());
            var deadline = DateTime.UtcNow + WaitLimit;
            while (DateTime.UtcNow < deadline && !process.HasExited)
            {
                (status, recordedId) = _record.Read();
                if (recordedId == process.Id && status == StatusRecord.Running)
                {
                    Console.WriteLine($"The {Name} service was started (process {process.Id}).");
                    return TopshelfExitCode.Ok;
                }
                Thread.Sleep(100);
            }
            Console.Error.WriteLine($"The {Name} service did not start.");
            return TopshelfExitCode.StartServiceFailed;
        }

        /// <summary>
        /// Topshelf's stop command stops the installed service through the service control manager.
        /// This stub instead sends SIGTERM to the process id in the status record. It counts the
        /// stop as successful when that process ends within 30 seconds.
        /// </summary>
        public TopshelfExitCode StopRunning()
        {
            var (status, recordedId) = _record.Read();
            if (status == null || status == StatusRecord.Stopped || !IsAlive(recordedId))
            {
                Console.Error.WriteLine($"The {Name} service is not running.");
                return TopshelfExitCode.ServiceNotRunning;
            }

            using (var kill = Process.Start(new ProcessStartInfo("kill", $"-TERM {recordedId}") { UseShellExecute = false }))
            {
                kill.WaitForExit();
            }
            var deadline = DateTime.UtcNow + WaitLimit;
            while (DateTime.UtcNow < deadline)
            {
                if (!IsAlive(recordedId))
                {
                    Console.WriteLine($"The {Name} service was stopped.");
                    return TopshelfExitCode.Ok;
                }
                Thread.Sleep(100);
            }
            Console.Error.WriteLine($"The {Name} service did not stop.");
            return TopshelfExitCode.StopServiceFailed;
        }

        /// <summary>
        /// This same program with "run". Under Mono the process is the runtime, which is given the
        /// program's path; on Unix a shell detaches it from this console's input and output.
        /// </summary>
        private static ProcessStartInfo BackgroundStartInfo()
        {
            var program = Assembly.GetEntryAssembly().Location;
            var runtime = Process.GetCurrentProcess().MainModule.FileName;
            var command = string.Equals(runtime, program, StringComparison.OrdinalIgnoreCase)
                ? $"{Quote(program)} run"
                : $"{Quote(runtime)} {Quote(program)} run";
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                return new ProcessStartInfo(program, "run") { UseShellExecute = false, CreateNoWindow = true };
            }
            return new ProcessStartInfo("/bin/sh", $"-c {Quote($"exec {command} </dev/null >/dev/null 2>&1")}")
            {
                UseShellExecute = false
            };
        }

        private static string Quote(string value) => "'" + value.Replace("'", "'\\''") + "'";

        private static bool IsAlive(int processId)
        {
            if (processId <= 0)
            {
                return false;
            }
            try
            {
                using (var process = Process.GetProcessById(processId))
                {
                    return !process.HasExited;
                }
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// Mono delivers signals through Mono.Posix's UnixSignal, a wait handle (its Ctrl+C event
        /// needs a terminal). It is looked up at run time so the stand-in needs no reference to it;
        /// where it is absent (Windows) Ctrl+C comes through Console.CancelKeyPress.
        /// </summary>
        private static void WatchSignal(string name, EventWaitHandle stopRequested)
        {
            const string assembly = ", Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756";
            var signalType = Type.GetType("Mono.Unix.UnixSignal" + assembly);
            var signumType = Type.GetType("Mono.Unix.Native.Signum" + assembly);
            if (signalType == null || signumType == null)
            {
                return;
            }
            var signal = (WaitHandle)Activator.CreateInstance(signalType, Enum.Parse(signumType, name));
            new Thread(() =>
            {
                if (signal.WaitOne())
                {
                    stopRequested.Set();
                }
            }) { IsBackground = true, Name = name + " watcher" }.Start();
        }
    }
}
