/*
 * Copies an ExceptionReport field by field into a SubmitExceptionReportPayLoad, adding the tags,
 * instance and occurrence count the caller supplies.
 */
using System.Collections.Generic;
using Telrario.Common.Telemetry.Clients;
using Telrario.Common.Telemetry.Models;

namespace Telrario.Common.Telemetry.Services.Exceptions
{
    public class ExceptionReportMapper
    {
        /// <summary>
        /// The report's LoggerName becomes the payload's Logger; a null report throws
        /// NullReferenceException on the first field read.
        /// </summary>
        public SubmitExceptionReportPayLoad CreateFrom(ExceptionReport report, IReadOnlyDictionary<string, string> tags, string instance, int occurrences)
        {
            return new SubmitExceptionReportPayLoad
            {
                Timestamp = report.Timestamp,
                Instance = instance,
                Tags = tags,
                Logger = report.LoggerName,
                Message = report.Message,
                ExceptionType = report.ExceptionType,
                StackTrace = report.StackTrace,
                Occurrences = occurrences
            };
        }
    }
}
