using Telrario.Common.Logs;
using Telrario.Common.Utilities;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Telrario.AgentServices.SensorEngine.SensorSetup.Installing.Clients
{
	/// <summary>
	/// Client for installing/uninstalling Telrario Native Module using Appcmd
	/// </summary>
	public class NativeModuleClient : INativeModuleClient
	{
		/// <summary>
		/// Expanded once when the type loads, so the path always points at the system directory's
		/// inetsrv appcmd.exe.
		/// </summary>
		private static readonly string AppCmdPath = Environment.ExpandEnvironmentVariables(@"%systemroot%\system32\inetsrv\appcmd.exe");

		private const string NativeModuleName32 = "TelrarioNativeHttpModule-32";
		private const string NativeModuleName64 = "TelrarioNativeHttpModule-64";
		private const string Bitness32 = "bitness32";
		private const string Bitness64 = "bitness64";

		private const int WaitForAppCmdTimeout = 10000;	// 10 seconds

		private readonly string _installDirectory;

		public NativeModuleClient(ITelrarioDirectoryProvider directoryProvider)
		{
			_installDirectory = directoryProvider.InstallDirectoryService;
		}

		/// <summary>
		/// Install the .NET Agent Profiler as 32-bit native module
		/// </summary>
		/// <param name="cancellationToken"></param>
		/// <returns>Task</returns>
		public async Task Install32BitModule(CancellationToken cancellationToken = default)
		{
			await InstallNativeModule(_installDirectory, NativeModuleName32, Bitness32, cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Install the .NET Agent Profiler as a 64-bit native module
		/// </summary>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <returns>Task</returns>
		public async Task Install64BitModule(CancellationToken cancellationToken = default)
		{
			await InstallNativeModule(_installDirectory, NativeModuleName64, Bitness64, cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Uninstall the 32-bit .NET Agent Profiler if one is registered with IIS
		/// </summary>
		/// <returns>Task</returns>
		public async Task Uninstall32BitModule(CancellationToken cancellationToken = default)
		{
			await UninstallNativeModule(NativeModuleName32, cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Uninstall the 64-bit .NET Agent Profiler if one is registered with IIS
		/// </summary>
		/// <returns>Task</returns>
		public async Task Uninstall64BitModule(CancellationToken cancellationToken = default)
		{
			await UninstallNativeModule(NativeModuleName64, cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Installs the Telrario native module
		/// </summary>
		/// <param name="installDirectory">Full path to directory holding native module</param>
		/// <param name="nativeModuleName">Name of native module</param>
		/// <param name="bitnessString">"bitness64" or "bitness32"</param>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <returns>Task</returns>
		private static async Task InstallNativeModule(
			string installDirectory,
			string nativeModuleName,
			string bitnessString,
			CancellationToken cancellationToken = default)
		{
			// Telrario HTTP Module is installed to precondition specified by bitness value
			// Handles the scenario of multiple versions of module installed at the same time

			string modulePath = Path.Combine(installDirectory, $"{nativeModuleName}.dll");

			// Checked before calling appcmd so a missing DLL fails with the expected path rather
			// than registering a module that cannot load.
			if (!File.Exists(modulePath))
				throw new FileNotFoundException($"Telrario Native HTTP Module is not accessible or missing. Cannot install Telrario native module. Expected path: {modulePath}");

			// The precondition limits the module to worker processes of the matching bitness,
			// which lets the 32-bit and 64-bit modules both be registered without loading the
			// wrong image. The image path is quoted so an install directory with spaces stays one
			// argument.
			string installArgs = $"install module /name:{nativeModuleName} /image:\"{modulePath}\" /precondition:{bitnessString}";

			Logging.GlobalLogger.Debug(() => $"Installing Telrario Native HTTP Module - {AppCmdPath} {installArgs}");

			await ExecuteAppcmd(installArgs, cancellationToken).ConfigureAwait(false);

			Logging.GlobalLogger.Info("{0} has been registered with IIS", modulePath);
		}

		/// <summary>
		/// Uninstalls a Telrario native module
		/// </summary>
		/// <param name="nativeModuleName">Name of native module to uninstall</param>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <returns>Task</returns>
		private static async Task UninstallNativeModule(string nativeModuleName, CancellationToken cancellationToken = default)
		{
			// Every failure, including a missing appcmd.exe, a timeout or a non-zero exit, is
			// logged here and never reaches the caller, so uninstalling a module that is not
			// registered does not stop the service.
			try
			{
				string uninstallArgs = $"uninstall module {nativeModuleName}";

				Logging.GlobalLogger.Debug(() => $"Uninstalling Telrario Native HTTP Module - {AppCmdPath} {uninstallArgs}");

				await ExecuteAppcmd(uninstallArgs, cancellationToken).ConfigureAwait(false);

				Logging.GlobalLogger.Info("{0} has been unregistered with IIS", nativeModuleName);
			}
			catch (Exception ex)
			{
				// app crash if we cant uninstall a module. log and ignore.
				Logging.GlobalLogger.Error(ex, "Exception raising while uninstalling Telrario Native Module {0}", nativeModuleName);
			}
		}

		/// <summary>
		/// Runs the appcmd.exe with the given arguments
		/// </summary>
		/// <param name="arguments">Arguments to pass to appcmd</param>
		/// <param name="cancellationToken"></param>
		/// <returns>Task</returns>
		private static async Task ExecuteAppcmd(string arguments, CancellationToken cancellationToken = default)
		{
			if (!File.Exists(AppCmdPath))
				throw new FileNotFoundException($"Appcmd.exe is not accessible or missing. Cannot install Telrario native module. Expected path: {AppCmdPath}");

			var psi = new ProcessStartInfo(AppCmdPath)
			{
				Arguments = arguments,
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};

			using (var process = Process.Start(psi))
			{
				// Waits at most 10000 ms (10 seconds); cancellation stops the wait but leaves the
				// process running.
				await process.WaitForExitAsync(WaitForAppCmdTimeout, cancellationToken).ConfigureAwait(false);

				// HasExited is checked rather than the returned flag, so a process that exits just
				// after the wait gives up still counts as finished. Kill can throw if the process
				// exits between this check and the call.
				if (!process.HasExited)
				{
					// The process is hanging and needs to be killed
					process.Kill();
					// The arguments appear twice in this message; the seconds value is the timeout
					// divided by 1000, e.g. 10.
					throw new ProfilerSetupException($"Appcmd.exe {psi.Arguments} was unable to complete after {WaitForAppCmdTimeout / 1000} seconds for the command: {psi.Arguments}");
				}
				// Output is read only after exit and only when the process finished; if appcmd
				// wrote more than the pipe buffer holds before exiting, it would block and hit the
				// timeout. The timeout kill throws before any read.
				var stdOut = await process.StandardOutput.ReadToEndAsync().ConfigureAwait(false);
				var stdErr = await process.StandardError.ReadToEndAsync().ConfigureAwait(false);

				Logging.GlobalLogger.Debug(() =>
					$"AppCmd.exe {psi.Arguments} returned code [{process.ExitCode}] Standard Output: [{stdOut}]");

				if (process.ExitCode != 0)
				{
					// Check for error of Adding a duplicate element
					if (stdOut.Contains("Failed to add duplicate collection element"))
					{
						Logging.GlobalLogger.Warn("Appcmd returned a duplicate error for this module. We can continue, even though the module should not have been installed - {0}", stdOut);
					}
					else
						throw new ProfilerSetupException(
							$"AppCmd.exe {psi.Arguments} returned code [{process.ExitCode}] Std Out: [{stdOut}] Error Output: [{stdErr}]");
				}
			}
		}
	}
}
