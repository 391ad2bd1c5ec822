// Stand-in for Topshelf, the Windows service host, which is not served here. Only what
// WindowsService/Program.cs calls. Commands (the first program argument):
//   (none) or run  runs the service in this process until Ctrl+C or SIGTERM;
//   start          starts this same program with "run" in the background;
//   stop           sends SIGTERM to the copy the status record names.
// The status record is what the tray's ServiceController stand-in reads (see StatusRecord).
using System;
using System.Linq;

namespace Topshelf
{
    public enum TopshelfExitCode
    {
        Ok = 0,
        AbnormalExit = 1,
        ServiceAlreadyRunning = 2,
        ServiceNotRunning = 3,
        StartServiceFailed = 4,
        StopServiceFailed = 5,
        InvalidArgument = 6
    }

    public static class HostFactory
    {
        public static TopshelfExitCode Run(Action<HostConfigurator> configure)
        {
            var configurator = new HostConfigurator();
            configure(configurator);
            var args = Environment.GetCommandLineArgs().Skip(1).ToArray();
            var command = args.Length == 0 ? "run" : args[0].ToLowerInvariant();
            var host = new ConsoleHost(configurator);
            switch (command)
            {
                case "run":
                    return host.Run();
                case "start":
                    return host.StartInBackground();
                case "stop":
                    return host.StopRunning();
                default:
                    Console.Error.WriteLine($"Unknown command '{args[0]}'. Use: run | start | stop");
                    return TopshelfExitCode.InvalidArgument;
            }
        }
    }
}
