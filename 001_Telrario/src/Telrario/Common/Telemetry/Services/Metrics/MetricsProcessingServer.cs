/*
 * Runs a background loop that sends queued metric measurements to the telemetry service until
 * cancellation or until telemetry is disabled. Before looping, it stops if the opt-out is active
 * or if the configuration says to ignore certificate errors. Each measurement is taken from the
 * collector and submitted one at a time. A transient error pauses the loop for sixty seconds,
 * while a permanent error or any exception from submission disables telemetry the same way as the
 * early checks.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telrario.Common.Configurations;
using Telrario.Common.Logs;
using Telrario.Common.Processing;
using Telrario.Common.Telemetry.Models;
using Telrario.Common.Wrappers;
using NLog;

namespace Telrario.Common.Telemetry.Services.Metrics
{
    public class MetricsProcessingServer : IProcessingServer
    {
        private static readonly ILogger Logger =
            NLogManager.CreateLogger(nameof(MetricsProcessingServer));

        private readonly ITelemetryOptOut _optOut;
        private readonly IMetricsCollector _collector;
        private readonly ITelemetryService _service;
        private readonly ITaskWrap _taskWrap;
        private readonly IConfiguration _config;

        public string Name => nameof(MetricsProcessingServer);

        public MetricsProcessingServer(
            ITelemetryOptOut optOut, IMetricsCollector collector,
            ITelemetryService service, ITaskWrap taskWrap,
            IConfiguration config
        )
        {
            this._optOut = optOut;
            this._collector = collector;
            this._service = service;
            this._taskWrap = taskWrap;
            this._config = config;
        }

        public async Task Process(CancellationToken cancellationToken, ProcessingServerContext processingServerContext)
        {
            // Both early exits and the catch block follow the same order: the collector stops
            // queuing measurements, then the context is asked to shut this server down, so
            // measurements no longer pile up once submission stops.
            if (_optOut.IsOptOutActive())
            {
                Logger.Info("Telemetry opt-out is in effect, all telemetry collection is suppressed.");
                _collector.DisableQueuing();
                processingServerContext.ShutdownProcessingServer();
                return;
            }

            if (_config.GetBoolValue("api.certificate.ignore_cert_errors"))
            {
                Logger.Info("The configuration value api.certificate.ignore_cert_errors is enabled. Telemetry will be disabled.");
                _collector.DisableQueuing();
                processingServerContext.ShutdownProcessingServer();
                return;
            }

            Logger.Info("Anonymous telemetry is now active. Opt-out of telemetry by setting the TELRARIO_DOTNET_TELEMETRY_OPTOUT environment variable to '1' or 'true'.");

            while (!cancellationToken.IsCancellationRequested)
            {
                // The take sits outside the try, so only failures from submission and from the
                // result handling below reach the catch.
                var measurement = _collector.BlockingTake(cancellationToken);
                try
                {
                    var result = await _service.SubmitMeasurement(measurement, cancellationToken);
                    Logger.Trace(
                        $"Submitted measurement for path {measurement.Path}. Got {result}.");
                    // Any result other than the two error cases falls through, and the loop moves
                    // on to the next measurement.
                    switch (result)
                    {
                        case TelemetrySubmissionResult.PermanentError:
                            // Throwing here sends a permanent error into the catch below, so it
                            // disables telemetry just like an exception from the service.
                            throw new Exception("A permanent error occurred during telemetry submission.");
                        case TelemetrySubmissionResult.TransientError:
                            Logger.Trace("A transient error occurred during telemetry submission. Sleeping 60 seconds before trying again. The last measurement was dropped.");
                            // The loop's token is not passed to this pause, so cancellation is
                            // next checked by the while condition.
                            await _taskWrap.Delay(60_000, CancellationToken.None);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Trace(ex, "An error occurred during telemetry submission. Telemetry will be disabled.");
                    _collector.DisableQueuing();
                    processingServerContext.ShutdownProcessingServer();
                    return;
                }
            }
        }
    }
}
