/*
 * Configures and runs the agent as a Windows service through Topshelf. The service starts
 * automatically under a virtual service account. A named global mutex gates each start and stop
 * call, and the service recovery settings restart it after failures. The Topshelf exit code
 * becomes the process exit code.
 */
using System;
using Topshelf;

namespace Telrario.WindowsService
{
    public static class Program
    {
        static int Main()
        {
            var exitCode = HostFactory.Run(host =>
            {
                host.SetServiceName("DotnetAgentSvc");
                host.SetDisplayName("Telrario.NET Main Service");
                host.SetDescription("Manages the Telrario.NET agent. This includes set up of the Telrario.NET instrumentation engine, communication with Telrario, agent updates, and web server control. Stopping this service will remove instrumentation which will stop Telrario.NET's analysis and protection. NOTE: Starting or stopping this service will restart IIS.");
                host.RunAsVirtualServiceAccount();
                host.StartAutomatically();

                host.Service<Agent>(service =>
                {
                    // The ServiceManager is built when Topshelf constructs the service instance,
                    // before any start call.
                    service.ConstructUsing(_ => new Agent(AgentServices.ServiceManagerBuilder.Build()));
                    service.WhenStarted(x => {
                        // If another process holds the mutex, Start is skipped; the mutex is
                        // released when Start returns, and because Agent.Start only queues work,
                        // this guards the call itself.
                        if (SingleInstanceMutex.TryAcquire(out var singleInstanceMutex))
                        {
                            using (singleInstanceMutex)
                            {
                                x.Start();
                            }
                        }
                    });
                    service.WhenStopped(x => {
                        // Stop follows the same rule, so it is skipped while another process holds
                        // the mutex.
                        if (SingleInstanceMutex.TryAcquire(out var singleInstanceMutex))
                        {
                            using (singleInstanceMutex)
                            {
                                x.Stop();
                            }
                        }
                    });
                });
                host.EnableServiceRecovery(recovery =>
                {
                    // Each RestartService call adds one recovery action, so the first and second
                    // failures each restart the service after one minute.
                    recovery.RestartService(1); // If the service fails/terminates, after 1 minute, the service will restart.
                    recovery.RestartService(1); // If the service fails/terminates, after 1 minute, the service will restart.
                    recovery.SetResetPeriod(1); // 1 day
                });


            });
            // Converts the exit code to its underlying integral type before casting it to int for
            // the process exit code.
            return (int)Convert.ChangeType(exitCode, exitCode.GetTypeCode());
        }
    }
}
