/*
 * Implements ITeamServerClient on top of RestEase. Each of the four methods turns its arguments
 * into a RequestInfo for a POST under agents/v1.0 and hands it to the injected IRequester, which
 * sends it and returns a RestEaseTeamServerResponse. Every request carries the UserAgent, ApiKey
 * and Authorization property values as headers, plus the same five URL-encoded path segments;
 * three of the methods also send a serialized body. The interface MethodInfo for each method is
 * looked up once and cached in a static field shared by all instances. Set the header properties
 * before calling a method, because each call reads them while building its request.
 */
namespace Telrario.TeamServer.Clients.TeamServer.RestEaseGeneratedTypes
{
	/// <summary>
	/// This keeps the type out of IntelliSense listings, so callers work through the
	/// ITeamServerClient interface.
	/// </summary>
	[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
	internal class Implementation_1_ITeamServerClient : ITeamServerClient, global::System.IDisposable
	{
		/// <summary>
		/// Every built request is sent through this requester, and Dispose disposes it.
		/// </summary>
		private readonly global::RestEase.IRequester requester;
		/// <summary>
		/// Each of these four fields caches the interface MethodInfo for one method. It is filled
		/// on that method's first call, kept for the life of the process, and passed into every
		/// RequestInfo that method builds.
		/// </summary>
		private static global::System.Reflection.MethodInfo methodInfo_RouteObserved;
		private static global::System.Reflection.MethodInfo methodInfo_ApplicationInventory;
		private static global::System.Reflection.MethodInfo methodInfo_LibraryUsage;
		private static global::System.Reflection.MethodInfo methodInfo_Heartbeat;
		/// <summary>
		/// Obsolete with error set to true makes any direct construction in source a compile error.
		/// The message points callers to RestClient.For&lt;ITeamServerClient&gt; instead.
		/// </summary>
		[global::System.Obsolete("Do not use this type directly. Use RestClient.For<ITeamServerClient>(...)", true)]
		public Implementation_1_ITeamServerClient(global::RestEase.IRequester requester)
		{
			this.requester = requester;
		}

		/// <summary>
		/// These three properties are read each time a request is built, not stored in a request. A
		/// change therefore applies only to calls made after it, and requests already started keep
		/// the values they read.
		/// </summary>
		public string UserAgent { get; set; }

		public string ApiKey { get; set; }

		public string Authorization { get; set; }

		public global::System.Threading.Tasks.Task<global::Telrario.TeamServer.RestEase.RestEaseTeamServerResponse> RouteObserved(string serverHostName, string serverPath, string serverType, string appLanguage, string appName, global::Telrario.TeamServer.Clients.TeamServer.Models.ObservedRoute body)
		{
			// The lookup happens lazily and without a lock, so concurrent first calls may each
			// resolve the method. Each of them resolves the same interface method and stores it in
			// the field.
			if (methodInfo_RouteObserved == null)
			{
				System.Linq.Expressions.ParameterExpression x = global::System.Linq.Expressions.Expression.Parameter(typeof(ITeamServerClient), "x");
				// Builds, without invoking it, the expression x => x.RouteObserved(null, null,
				// null, null, null, null) so that GetInterfaceMethodInfo can read the MethodInfo
				// from it. The null constants only satisfy the parameter types. GetMethod picks
				// the overload by the exact Type array, so if the interface signature changes it
				// returns null and Expression.Call throws ArgumentNullException.
				global::System.Reflection.MethodInfo method = global::RestEase.Implementation.ImplementationHelpers.GetInterfaceMethodInfo(global::System.Linq.Expressions.Expression.Lambda<global::System.Func<ITeamServerClient, global::System.Threading.Tasks.Task<global::Telrario.TeamServer.RestEase.RestEaseTeamServerResponse>>>(global::System.Linq.Expressions.Expression.Call(x, typeof(ITeamServerClient).GetMethod("RouteObserved", new global::System.Type[]{typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(global::Telrario.TeamServer.Clients.TeamServer.Models.ObservedRoute)}), global::System.Linq.Expressions.Expression.Constant(null, typeof(string)), global::System.Linq.Expressions.Expression.Constant(null, typeof(string)), global::System.Linq.Expressions.Expression.Constant(null, typeof(string)), global::System.Linq.Expressions.Expression.Constant(null, typeof(string)), global::System.Linq.Expressions.Expression.Constant(null, typeof(string)), global::System.Linq.Expressions.Expression.Constant(null, typeof(global::Telrario.TeamServer.Clients.TeamServer.Models.ObservedRoute))), x));
				methodInfo_RouteObserved = method;
			}

			// This is a relative URL template, and the path parameters added below fill its braces
			// by name. This endpoint is the only one of the four under routes; the other three sit
			// under applications.
			global::RestEase.Implementation.RequestInfo requestInfo = new global::RestEase.Implementation.RequestInfo(global::System.Net.Http.HttpMethod.Post, "agents/v1.0/routes/{serverHostName}/{serverPath}/{serverType}/{appLanguage}/{appName}/observed", methodInfo_RouteObserved);
			// A non-success status does not raise ApiException. A 4xx or 5xx reply reaches the
			// caller as an ordinary RestEaseTeamServerResponse result, so the caller has to
			// inspect it.
			requestInfo.AllowAnyStatusCode = true;
			// Headers
			requestInfo.AddPropertyHeader<string>("User-Agent", UserAgent, null, null);
			// Header values come from the properties, not from method arguments. The two null
			// arguments leave the format and default value unset.
			requestInfo.AddPropertyHeader<string>("API-Key", ApiKey, null, null);
			requestInfo.AddPropertyHeader<string>("Authorization", Authorization, null, null);
			// Path
			requestInfo.AddPathParameter<string>(global::RestEase.PathSerializationMethod.Serialized, "serverHostName", serverHostName, null, true);
			// The final true URL-encodes each value, so a serverPath of /api/v1 is sent as
			// %2Fapi%2Fv1 and stays one segment instead of adding two. Serialized passes each
			// value through the requester's path serializer rather than plain ToString.
			requestInfo.AddPathParameter<string>(global::RestEase.PathSerializationMethod.Serialized, "serverPath", serverPath, null, true);
			requestInfo.AddPathParameter<string>(global::RestEase.PathSerializationMethod.Serialized, "serverType", serverType, null, true);
			requestInfo.AddPathParameter<string>(global::RestEase.PathSerializationMethod.Serialized, "appLanguage", appLanguage, null, true);
			requestInfo.AddPathParameter<string>(global::RestEase.PathSerializationMethod.Serialized, "appName", appName, null, true);
			// Body
			requestInfo.SetBodyParameterInfo<global::Telrario.TeamServer.Clients.TeamServer.Models.ObservedRoute>(global::RestEase.BodySerializationMethod.Serialized, body);
			// The task is returned without awaiting. RequestAsync serializes the body with the
			// requester's body serializer and deserializes the reply into
			// RestEaseTeamServerResponse. Network failures surface through the returned task.
			return requester.RequestAsync<global::Telrario.TeamServer.RestEase.RestEaseTeamServerResponse>(requestInfo);
		}

		/// <summary>
		/// This method matches RouteObserved step for step, except that it targets the inventory
		/// endpoint under applications and sends an ApplicationInventory body, which is serialized
		/// as session_id plus a routes list.
		/// </summary>
		public global::System.Threading.Tasks.Task<global::Telrario.TeamServer.RestEase.RestEaseTeamServerResponse> ApplicationInventory(string serverHostName, string serverPath, string serverType, string appLanguage, string appName, global::Telrario.TeamServer.Clients.TeamServer.Models.ApplicationInventory body)
		{
			if (methodInfo_ApplicationInventory == null)
			{
				System.Linq.Expressions.ParameterExpression x = global::System.Linq.Expressions.Expression.Parameter(typeof(ITeamServerClient), "x");
				// This is the same lookup as in RouteObserved. The last entry in the Type array
				// must match the interface's body parameter type exactly, or GetMethod finds
				// nothing.
				global::System.Reflection.MethodInfo method = global::RestEase.Implementation.ImplementationHelpers.GetInterfaceMethodInfo(global::System.Linq.Expressions.Expression.Lambda<global::System.Func<ITeamServerClient, global::System.Threading.Tasks.Task<global::Telrario.TeamServer.RestEase.RestEaseTeamServerResponse>>>(global::System.Linq.Expressions.Expression.Call(x, typeof(ITeamServerClient).GetMethod("ApplicationInventory", new global::System.Type[]{typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(global::Telrario.TeamServer.Clients.TeamServer.Models.ApplicationInventory)}), global::System.Linq.Expressions.Expression.Constant(null, typeof(string)), global::System.Linq.Expressions.Expression.Constant(null, typeof(string)), global::System.Linq.Expressions.Expression.Constant(null, typeof(string)), global::System.Linq.Expressions.Expression.Constant(null, typeof(string)), global::System.Linq.Expressions.Expression.Constant(null, typeof(string)), global::System.Linq.Expressions.Expression.Constant(null, typeof(global::Telrario.TeamServer.Clients.TeamServer.Models.ApplicationInventory))), x));
				methodInfo_ApplicationInventory = method;
			}

			global::RestEase.Implementation.RequestInfo requestInfo = new global::RestEase.Implementation.RequestInfo(global::System.Net.Http.HttpMethod.Post, "agents/v1.0/applications/{serverHostName}/{serverPath}/{serverType}/{appLanguage}/{appName}/inventory", methodInfo_ApplicationInventory);
			requestInfo.AllowAnyStatusCode = true;
			// Headers
			requestInfo.AddPropertyHeader<string>("User-Agent", UserAgent, null, null);
			requestInfo.AddPropertyHeader<string>("API-Key", ApiKey, null, null);
			requestInfo.AddPropertyHeader<string>("Authorization", Authorization, null, null);
			// Path
			requestInfo.AddPathParameter<string>(global::RestEase.PathSerializationMethod.Serialized, "serverHostName", serverHostName, null, true);
			requestInfo.AddPathParameter<string>(global::RestEase.PathSerializationMethod.Serialized, "serverPath", serverPath, null, true);
			requestInfo.AddPathParameter<string>(global::RestEase.PathSerializationMethod.Serialized, "serverType", serverType, null, true);
			requestInfo.AddPathParameter<string>(global::RestEase.PathSerializationMethod.Serialized, "appLanguage", appLanguage, null, true);
			requestInfo.AddPathParameter<string>(global::RestEase.PathSerializationMethod.Serialized, "appName", appName, null, true);
			// Body
			requestInfo.SetBodyParameterInfo<global::Telrario.TeamServer.Clients.TeamServer.Models.ApplicationInventory>(global::RestEase.BodySerializationMethod.Serialized, body);
			return requester.RequestAsync<global::Telrario.TeamServer.RestEase.RestEaseTeamServerResponse>(requestInfo);
		}

		/// <summary>
		/// Posts an ObservedLibraryUsageReport to library-usage. Apart from the endpoint and the
		/// body type, it matches ApplicationInventory step for step.
		/// </summary>
		public global::System.Threading.Tasks.Task<global::Telrario.TeamServer.RestEase.RestEaseTeamServerResponse> LibraryUsage(string serverHostName, string serverPath, string serverType, string appLanguage, string appName, global::Telrario.TeamServer.Clients.TeamServer.Models.ObservedLibraryUsageReport body)
		{
			if (methodInfo_LibraryUsage == null)
			{
				System.Linq.Expressions.ParameterExpression x = global::System.Linq.Expressions.Expression.Parameter(typeof(ITeamServerClient), "x");
				global::System.Reflection.MethodInfo method = global::RestEase.Implementation.ImplementationHelpers.GetInterfaceMethodInfo(global::System.Linq.Expressions.Expression.Lambda<global::System.Func<ITeamServerClient, global::System.Threading.Tasks.Task<global::Telrario.TeamServer.RestEase.RestEaseTeamServerResponse>>>(global::System.Linq.Expressions.Expression.Call(x, typeof(ITeamServerClient).GetMethod("LibraryUsage", new global::System.Type[]{typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(global::Telrario.TeamServer.Clients.TeamServer.Models.ObservedLibraryUsageReport)}), global::System.Linq.Expressions.Expression.Constant(null, typeof(string)), global::System.Linq.Expressions.Expression.Constant(null, typeof(string)), global::System.Linq.Expressions.Expression.Constant(null, typeof(string)), global::System.Linq.Expressions.Expression.Constant(null, typeof(string)), global::System.Linq.Expressions.Expression.Constant(null, typeof(string)), global::System.Linq.Expressions.Expression.Constant(null, typeof(global::Telrario.TeamServer.Clients.TeamServer.Models.ObservedLibraryUsageReport))), x));
				methodInfo_LibraryUsage = method;
			}

			global::RestEase.Implementation.RequestInfo requestInfo = new global::RestEase.Implementation.RequestInfo(global::System.Net.Http.HttpMethod.Post, "agents/v1.0/applications/{serverHostName}/{serverPath}/{serverType}/{appLanguage}/{appName}/library-usage", methodInfo_LibraryUsage);
			requestInfo.AllowAnyStatusCode = true;
			// Headers
			requestInfo.AddPropertyHeader<string>("User-Agent", UserAgent, null, null);
			requestInfo.AddPropertyHeader<string>("API-Key", ApiKey, null, null);
			requestInfo.AddPropertyHeader<string>("Authorization", Authorization, null, null);
			// Path
			requestInfo.AddPathParameter<string>(global::RestEase.PathSerializationMethod.Serialized, "serverHostName", serverHostName, null, true);
			requestInfo.AddPathParameter<string>(global::RestEase.PathSerializationMethod.Serialized, "serverPath", serverPath, null, true);
			requestInfo.AddPathParameter<string>(global::RestEase.PathSerializationMethod.Serialized, "serverType", serverType, null, true);
			requestInfo.AddPathParameter<string>(global::RestEase.PathSerializationMethod.Serialized, "appLanguage", appLanguage, null, true);
			requestInfo.AddPathParameter<string>(global::RestEase.PathSerializationMethod.Serialized, "appName", appName, null, true);
			// Body
			requestInfo.SetBodyParameterInfo<global::Telrario.TeamServer.Clients.TeamServer.Models.ObservedLibraryUsageReport>(global::RestEase.BodySerializationMethod.Serialized, body);
			return requester.RequestAsync<global::Telrario.TeamServer.RestEase.RestEaseTeamServerResponse>(requestInfo);
		}

		/// <summary>
		/// Heartbeat takes no body parameter, so it sends a POST that carries only the headers and
		/// the five path segments.
		/// </summary>
		public global::System.Threading.Tasks.Task<global::Telrario.TeamServer.RestEase.RestEaseTeamServerResponse> Heartbeat(string serverHostName, string serverPath, string serverType, string appLanguage, string appName)
		{
			if (methodInfo_Heartbeat == null)
			{
				System.Linq.Expressions.ParameterExpression x = global::System.Linq.Expressions.Expression.Parameter(typeof(ITeamServerClient), "x");
				// The Type array here has five string entries and the call has five null
				// constants. Both lists must match the interface signature for GetMethod and
				// Expression.Call to succeed.
				global::System.Reflection.MethodInfo method = global::RestEase.Implementation.ImplementationHelpers.GetInterfaceMethodInfo(global::System.Linq.Expressions.Expression.Lambda<global::System.Func<ITeamServerClient, global::System.Threading.Tasks.Task<global::Telrario.TeamServer.RestEase.RestEaseTeamServerResponse>>>(global::System.Linq.Expressions.Expression.Call(x, typeof(ITeamServerClient).GetMethod("Heartbeat", new global::System.Type[]{typeof(string), typeof(string), typeof(string), typeof(string), typeof(string)}), global::System.Linq.Expressions.Expression.Constant(null, typeof(string)), global::System.Linq.Expressions.Expression.Constant(null, typeof(string)), global::System.Linq.Expressions.Expression.Constant(null, typeof(string)), global::System.Linq.Expressions.Expression.Constant(null, typeof(string)), global::System.Linq.Expressions.Expression.Constant(null, typeof(string))), x));
				methodInfo_Heartbeat = method;
			}

			global::RestEase.Implementation.RequestInfo requestInfo = new global::RestEase.Implementation.RequestInfo(global::System.Net.Http.HttpMethod.Post, "agents/v1.0/applications/{serverHostName}/{serverPath}/{serverType}/{appLanguage}/{appName}/heartbeat", methodInfo_Heartbeat);
			requestInfo.AllowAnyStatusCode = true;
			// Headers
			requestInfo.AddPropertyHeader<string>("User-Agent", UserAgent, null, null);
			requestInfo.AddPropertyHeader<string>("API-Key", ApiKey, null, null);
			requestInfo.AddPropertyHeader<string>("Authorization", Authorization, null, null);
			// Path
			requestInfo.AddPathParameter<string>(global::RestEase.PathSerializationMethod.Serialized, "serverHostName", serverHostName, null, true);
			requestInfo.AddPathParameter<string>(global::RestEase.PathSerializationMethod.Serialized, "serverPath", serverPath, null, true);
			requestInfo.AddPathParameter<string>(global::RestEase.PathSerializationMethod.Serialized, "serverType", serverType, null, true);
			requestInfo.AddPathParameter<string>(global::RestEase.PathSerializationMethod.Serialized, "appLanguage", appLanguage, null, true);
			requestInfo.AddPathParameter<string>(global::RestEase.PathSerializationMethod.Serialized, "appName", appName, null, true);
			// No body parameter info is set on this request, so RequestAsync sends it without
			// content.
			return requester.RequestAsync<global::Telrario.TeamServer.RestEase.RestEaseTeamServerResponse>(requestInfo);
		}

		/// <summary>
		/// This is an explicit interface implementation, so it is reached only through an
		/// IDisposable reference, a cast or a using statement.
		/// </summary>
		void global::System.IDisposable.Dispose()
		{
			// Disposes the requester that was passed to the constructor. Any other holder of that
			// requester cannot use it afterwards, and later calls on this client would go through
			// the disposed requester.
			requester.Dispose();
		}
	}
}
