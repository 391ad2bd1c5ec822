/*
 * Implements the telemetry client interface by turning each call into a RestEase RequestInfo and
 * passing it to the IRequester given at construction. Both methods POST a serialized collection to
 * a route under api/v1/telemetry, with the caller's path value placed in the {path} placeholder.
 * Each method finds its interface MethodInfo through an expression tree on first use and keeps it
 * in a static field shared by all instances. UserAgent should be set before any call, because
 * every request copies it into the User-Agent header. Non-success responses come back as the
 * HttpResponseMessage, so callers must check the status themselves.
 */
using RestEase;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Threading;
using RestEase.Implementation;
using System.ComponentModel;

#pragma warning disable // Unreachable code detected

namespace Telrario.Common.Telemetry.Clients.RestEaseGeneratedTypes
{
    /// <summary>
    /// A class which implements <see cref="global::Telrario.Common.Telemetry.Clients.ITelemetryClient"/>.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    // ReSharper disable once BadNamespaceBraces
    // ReSharper disable once CheckNamespace
    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "RedundantNameQualifier")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "PartialMethodWithSinglePart")]
    internal class Implementation_1_ITelemetryClient : global::Telrario.Common.Telemetry.Clients.ITelemetryClient
    {
        /// <summary>
        /// Performs every HTTP call; the constructor does not check it for null, so a null
        /// requester only fails at the first request.
        /// </summary>
        private readonly global::RestEase.IRequester requester;
        /// <summary>
        /// Static cache, null until the first SubmitMeasurement call, then reused by every instance
        /// of this class.
        /// </summary>
        private static global::System.Reflection.MethodInfo methodInfo_SubmitMeasurement;
        private static global::System.Reflection.MethodInfo methodInfo_SubmitExceptionReports;

        /// <summary>
        /// Read on each request into the User-Agent header; TelemetryClientFactory.Create sets it
        /// right after building the client.
        /// </summary>
        public string UserAgent { get;set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Implementation_1_ITelemetryClient"/> class.
        /// </summary>
        /// <param name="requester">The <see cref="global::RestEase.IRequester"/> to use to make requests.</param>
        [Obsolete("Do not use this type directly. Use RestClient.For<ITelemetryClient>(...)", true)]
        public Implementation_1_ITelemetryClient(global::RestEase.IRequester requester)
        {
            this.requester = requester;
        }
        
        /// <inheritdoc />
        public global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage> SubmitMeasurement(string path, global::System.Collections.Generic.IReadOnlyCollection<global::Telrario.Common.Telemetry.Clients.SubmitMeasurementPayLoad> measurements, global::System.Threading.CancellationToken cancellationToken = default)
        {
            // Only the first call builds the expression; later calls reuse the cached MethodInfo.
            if (methodInfo_SubmitMeasurement == null)
            {
                // The expression x => x.SubmitMeasurement(null, null, default) is built but never
                // run; its null and default constants only fix the argument types so the right
                // overload is found.
                var parameter1 = global::System.Linq.Expressions.Expression.Parameter(typeof(global::Telrario.Common.Telemetry.Clients.ITelemetryClient), "x");
                var lambdaExpression = global::System.Linq.Expressions.Expression.Lambda<global::System.Func<global::Telrario.Common.Telemetry.Clients.ITelemetryClient, global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage>>>(global::System.Linq.Expressions.Expression.Call(
                    parameter1,
                    typeof(global::Telrario.Common.Telemetry.Clients.ITelemetryClient).GetMethod("SubmitMeasurement", new global::System.Type[]{typeof(string), typeof(global::System.Collections.Generic.IReadOnlyCollection<global::Telrario.Common.Telemetry.Clients.SubmitMeasurementPayLoad>), typeof(global::System.Threading.CancellationToken)}),
                    new global::System.Linq.Expressions.Expression[]
                    {
                        global::System.Linq.Expressions.Expression.Constant(null, typeof(string)),
                        global::System.Linq.Expressions.Expression.Constant(null, typeof(global::System.Collections.Generic.IReadOnlyCollection<global::Telrario.Common.Telemetry.Clients.SubmitMeasurementPayLoad>)),
                        global::System.Linq.Expressions.Expression.Constant(default (global::System.Threading.CancellationToken), typeof(global::System.Threading.CancellationToken))
                    }), parameter1);
                // Pulls the MethodInfo out of the lambda's call node; RequestInfo carries it so
                // the requester knows which interface method issued the request.
                methodInfo_SubmitMeasurement = global::RestEase.Implementation.ImplementationHelpers.GetInterfaceMethodInfo<global::Telrario.Common.Telemetry.Clients.ITelemetryClient, global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage>>(lambdaExpression);
            }

            // The route is relative and is resolved against the base address the client was
            // created with.
            var requestInfo = new global::RestEase.Implementation.RequestInfo(global::System.Net.Http.HttpMethod.Post, "api/v1/telemetry/metrics/{path}", methodInfo_SubmitMeasurement);
            // The path value is inserted via ToString, and the false argument turns off URL
            // encoding, so a value such as "a/b" adds two path segments.
            requestInfo.AddPathParameter(global::RestEase.PathSerializationMethod.ToString, "path", path, null, false);
            // The collection becomes the request body, written by the requester's body serializer.
            requestInfo.SetBodyParameterInfo(global::RestEase.BodySerializationMethod.Serialized, measurements);
            requestInfo.CancellationToken = cancellationToken;
            // Without this, a non-success status would raise an ApiException; with it the response
            // is returned for the caller to inspect.
            requestInfo.AllowAnyStatusCode = true;
            requestInfo.AddPropertyHeader("User-Agent", UserAgent, null, null);
            // The returned task completes when the requester has the response.
            return requester.RequestWithResponseMessageAsync(requestInfo);
        }

        /// <inheritdoc />
        public global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage> SubmitExceptionReports(string path, global::System.Collections.Generic.IReadOnlyCollection<global::Telrario.Common.Telemetry.Clients.SubmitExceptionReportPayLoad> reports, global::System.Threading.CancellationToken cancellationToken = default)
        {
            // Same lazy lookup as SubmitMeasurement, cached in its own static field.
            if (methodInfo_SubmitExceptionReports == null)
            {
                // The expression x => x.SubmitExceptionReports(null, null, default) only picks out
                // the overload by its parameter types.
                var parameter1 = global::System.Linq.Expressions.Expression.Parameter(typeof(global::Telrario.Common.Telemetry.Clients.ITelemetryClient), "x");
                var lambdaExpression = global::System.Linq.Expressions.Expression.Lambda<global::System.Func<global::Telrario.Common.Telemetry.Clients.ITelemetryClient, global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage>>>(global::System.Linq.Expressions.Expression.Call(
                    parameter1,
                    typeof(global::Telrario.Common.Telemetry.Clients.ITelemetryClient).GetMethod("SubmitExceptionReports", new global::System.Type[]{typeof(string), typeof(global::System.Collections.Generic.IReadOnlyCollection<global::Telrario.Common.Telemetry.Clients.SubmitExceptionReportPayLoad>), typeof(global::System.Threading.CancellationToken)}),
                    new global::System.Linq.Expressions.Expression[]
                    {
                        global::System.Linq.Expressions.Expression.Constant(null, typeof(string)),
                        global::System.Linq.Expressions.Expression.Constant(null, typeof(global::System.Collections.Generic.IReadOnlyCollection<global::Telrario.Common.Telemetry.Clients.SubmitExceptionReportPayLoad>)),
                        global::System.Linq.Expressions.Expression.Constant(default (global::System.Threading.CancellationToken), typeof(global::System.Threading.CancellationToken))
                    }), parameter1);
                methodInfo_SubmitExceptionReports = global::RestEase.Implementation.ImplementationHelpers.GetInterfaceMethodInfo<global::Telrario.Common.Telemetry.Clients.ITelemetryClient, global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage>>(lambdaExpression);
            }

            // Matches SubmitMeasurement except for the exceptions route and the report payload
            // type.
            var requestInfo = new global::RestEase.Implementation.RequestInfo(global::System.Net.Http.HttpMethod.Post, "api/v1/telemetry/exceptions/{path}", methodInfo_SubmitExceptionReports);
            requestInfo.AddPathParameter(global::RestEase.PathSerializationMethod.ToString, "path", path, null, false);
            requestInfo.SetBodyParameterInfo(global::RestEase.BodySerializationMethod.Serialized, reports);
            requestInfo.CancellationToken = cancellationToken;
            // Error statuses are returned rather than thrown, as in SubmitMeasurement.
            requestInfo.AllowAnyStatusCode = true;
            requestInfo.AddPropertyHeader("User-Agent", UserAgent, null, null);
            return requester.RequestWithResponseMessageAsync(requestInfo);
        }
    }
}

#pragma warning restore // Unreachable code detected
