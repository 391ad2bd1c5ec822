/*
 * Sends telemetry measurements and exception reports through the telemetry client and turns each
 * HTTP outcome into a submission result. Both submit methods first fetch the machine id and
 * default tags from the tag container, build a payload, and post it to a path prefixed by runtime
 * kind. A success status gives Success, and a 4xx other than 429 gives PermanentError. Any other
 * non-success status gives TransientError, and any exception from the client call is logged at
 * trace level and reported as PermanentError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telrario.Common.Logs;
using Telrario.Common.Telemetry.Clients;
using Telrario.Common.Telemetry.Models;
using Telrario.Common.Telemetry.Services.Exceptions;
using Telrario.Common.Utilities;
using NLog;

namespace Telrario.Common.Telemetry
{
    public class TelemetryService : ITelemetryService
    {
        private static readonly ILogger Logger = NLogManager.CreateLogger("TelemetryService");

        /// <summary>
        /// Compared against the integer value of the response status code in both submit methods.
        /// </summary>
        private const int TooManyRequestsStatusCode = 429;
        
        private readonly ITelemetryDefaultTagContainer _defaultTagContainer;
        private readonly ITelemetryClient _client;
        private readonly IRuntimeUtil _runtimeUtil;
        private readonly ExceptionReportMapper _exceptionReportMapper;

        public TelemetryService(
            ITelemetryDefaultTagContainer defaultTagContainer,
            ITelemetryClient client,
            IRuntimeUtil runtimeUtil,
            ExceptionReportMapper exceptionReportMapper
        ){
            _defaultTagContainer = defaultTagContainer;
            _client = client;
            _runtimeUtil = runtimeUtil;
            _exceptionReportMapper = exceptionReportMapper;
        }
        
        public async Task<TelemetrySubmissionResult> SubmitMeasurement(TelemetryMeasurement measurement, CancellationToken cancellationToken = default)
        {
            var machineId = await _defaultTagContainer.GetMachineId(cancellationToken);
            var defaultTags = await _defaultTagContainer.GetDefaultTags(cancellationToken);
            // Default tags come first and extra tags follow. ToDictionary throws on a duplicate
            // key, so an extra tag that repeats a default tag key fails here, outside the try
            // block, and the exception reaches the caller instead of becoming PermanentError.
            var tags = defaultTags
                .Concat(measurement.ExtraTags)
                .ToDictionary(x => x.Key, x => x.Value);
            
            var path = CreatePath(measurement.Path);
            var payload = new SubmitMeasurementPayLoad(measurement.Timestamp, machineId)
            {
                Fields = measurement.Values,
                Tags = tags
            };

            try
            {
                // The single payload is wrapped in a one-element list, so the client is always
                // given a list even for one measurement.
                using (var response = await _client.SubmitMeasurement(path, new List<SubmitMeasurementPayLoad> { payload }, cancellationToken))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return TelemetrySubmissionResult.Success;
                    }

                    Logger.Trace($"An error occurred while submitting telemetry, got status code {response.StatusCode}.");
                    // For example, 400 or 404 gives PermanentError, 429 gives TransientError, and
                    // 500 or 503 fall through to TransientError; 3xx codes are not success codes
                    // and lie outside 400–499, so they also count as transient.
                    if ((int)response.StatusCode >= 400 && (int)response.StatusCode < 500 && (int)response.StatusCode != TooManyRequestsStatusCode)
                    {
                        // It does not make sense to try again for any 400 status codes _except_ a "Too Many Requests" status.
                        // Counter-intuitively, we try again for t-o-o-m-a-n-y requests, because they mean that the request itself
                        // was otherwise doing fine, it was just ratelimited.
                        return TelemetrySubmissionResult.PermanentError;
                    }
                    return TelemetrySubmissionResult.TransientError;
                }
            }
            catch (Exception e)
            {
                // Any exception thrown inside the try, including cancellation through the token,
                // is classed as permanent rather than retried.
                Logger.Trace(e, "An error occurred while submitting telemetry.");
                return TelemetrySubmissionResult.PermanentError;
            }
        }
        
        public async Task<TelemetrySubmissionResult> SubmitExceptionReports(IReadOnlyCollection<ExceptionReportWithOccurrences> exceptionReports, CancellationToken cancellationToken = default)
        {
            var machineId = await _defaultTagContainer.GetMachineId(cancellationToken);
            var defaultTags = await _defaultTagContainer.GetDefaultTags(cancellationToken);
            var path = CreatePath("exception-report");
            
            // Each report is mapped with the same default tags and machine id plus its own
            // occurrence count. ToList runs the mapping before the request, and an empty
            // collection still sends a request with an empty list.
            var payload = exceptionReports.Select(
                er => _exceptionReportMapper.CreateFrom(er.Report, defaultTags, machineId, er.Occurrences)).ToList();

            try
            {
                using (var response = await _client.SubmitExceptionReports(path, payload, cancellationToken))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return TelemetrySubmissionResult.Success;
                    }

                    Logger.Trace($"An error occurred while submitting exception reports, got status code {response.StatusCode}.");
                    if ((int)response.StatusCode >= 400 && (int)response.StatusCode < 500 && (int)response.StatusCode != TooManyRequestsStatusCode)
                    {
                        // It does not make sense to try again for any 400 status codes _except_ a "Too Many Requests" status.
                        // Counter-intuitively, we try again for t-o-o-m-a-n-y requests, because they mean that the request itself
                        // was otherwise doing fine, it was just ratelimited.
                        return TelemetrySubmissionResult.PermanentError;
                    }
                    return TelemetrySubmissionResult.TransientError;
                }
            }
            catch (Exception e)
            {
                Logger.Trace(e, "An error occurred while submitting exception report.");
                return TelemetrySubmissionResult.PermanentError;
            }
        }

        /// <summary>
        /// The prefix is chosen in priority order: running inside the agent service wins over the
        /// .NET Core check. For example, "exception-report" outside the service on .NET Framework
        /// becomes "dotnet/framework/exception-report".
        /// </summary>
        private string CreatePath(string pathSuffix)
        {
            if (_runtimeUtil.InsideAgentService)
            {
                return "dotnet/service/" + pathSuffix;
            }

            if (_runtimeUtil.NetCore)
            {
                return "dotnet/core/" + pathSuffix;
            }

            return "dotnet/framework/" + pathSuffix;
        }
    }
}
