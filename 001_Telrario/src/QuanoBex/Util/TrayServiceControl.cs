/*
 * Starts the agent service by running its executable with a "start" argument under an elevation
 * prompt. It finds the executable in the tray app's own directory: first from the running
 * process's main module, then from the assembly's code base. If the file is missing or the launch
 * fails, it shows an error dialog and writes an event log entry.
 */
using Telrario.Common.Logs;
using QuanoBex.Logs;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.ServiceProcess;
using System.Windows.Forms;

namespace QuanoBex.Util
{
    public static class TrayServiceControl
    {
        /// <summary>
        /// Looks for the service executable beside the running process, falling back to the
        /// assembly location. Under Mono the process is the runtime, so there only the assembly
        /// location is used.
        /// </summary>
        public static void StartAgentService()
        {
            string exeName = "DotnetAgentService.exe";
            // Under Mono the current process is the runtime, so the process-based lookup is
            // skipped and path starts as null.
            String path = Type.GetType("Mono.Runtime") == null ? GetPathByProcess() : null;

            if(path == null)
            {
                path = GetPathByAssembly();
            }
            
            string filePath = Path.Combine(path, exeName);

            if (!File.Exists(filePath))
            {
                MessageBox.Show(string.Format(QuanoBexResources.Error_StartService, "Could start service.  " + $"Service executable was not found at '{filePath}'"), QuanoBexResources.Error_Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                EventLogger logger = new EventLogger();
                logger.LogEvent(TelrarioLogLevel.Error, $"QuanoBex: Could not start service. Could not find service executable at '{filePath}'");
                return;
            }
            else
            {
                try
                {
                    // The "runas" verb works only with UseShellExecute true. It brings up the UAC
                    // prompt, and declining that prompt raises the Win32Exception handled below.
                    ProcessStartInfo startInfo = new ProcessStartInfo(filePath, "start")
                    {
                        Verb = "runas",
                        UseShellExecute = true
                    };

                    using (var p = new Process() { StartInfo = startInfo, EnableRaisingEvents = true })
                    {
                        p.Start();
                        // Blocks the calling thread for up to 30 000 ms (30 s), then returns even
                        // if the service process is still running.
                        p.WaitForExit(30000);
                    }
                }
                catch (Win32Exception ex)
                {
                    MessageBox.Show(string.Format(QuanoBexResources.Error_StartService, ex.Message), QuanoBexResources.Error_Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    EventLogger logger = new EventLogger();
                    logger.LogEvent(TelrarioLogLevel.Error, $"QuanoBex: Could not start service. Error: {ex}");
                }
            }
        }

        private static String GetPathByAssembly()
        {
            string codeBase = Assembly.GetExecutingAssembly().CodeBase;
            if (!String.IsNullOrEmpty(codeBase))
            {
                var uri = new UriBuilder(codeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
            return null;
        }

        private static String GetPathByProcess()
        {
            using (Process p = Process.GetCurrentProcess())
            {
                // MainModule?.FileName is the full path of the running executable. If it is null
                // or empty, the method returns null and the caller falls back to the assembly
                // location.
                String path = p.MainModule?.FileName;

                if (!String.IsNullOrEmpty(path))
                  return new FileInfo(path).DirectoryName;
            }
            return null;
        }
    }
}
