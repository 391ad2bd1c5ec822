/*
 * Reports server startup with the version, tags and environment, all read once from configuration
 * in the constructor, and turns the reply into a feature configuration. On a 200 reply the raw
 * body is stored and also deserialized into a ServerFeatureConfig held as TsObject, and the
 * server's activity timestamp is reset. A 408 asks for a retry, and other codes leave Status at
 * its default. The authentication check runs last, so it overrides any status set before it.
 * PreJit runs the deserializer once ahead of the first real reply.
 */
using Telrario.Common;
using Telrario.Common.Configurations;
using Telrario.Common.Logs;
using Telrario.Common.Serialization;
using Telrario.Common.TeamServerMessages;
using Telrario.Common.TeamServerMessages.ServerStartup;
using Telrario.Common.Utilities;
using Telrario.TeamServer.Interfaces;
using Telrario.TeamServer.Utilities;
using NLog;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Telrario.TeamServer.Requests
{
	/// <summary>
	/// Http request that should be sent to TS to report server startup.
	/// </summary>
	public class ServerRequest : JsonTeamServerBaseRequest<AgentStartupRequest>
	{
		private static readonly ILogger Logger = NLogManager.CreateLogger(nameof(ServerRequest));

		private readonly string _version;
		private readonly ServerEnvironment? _environment;
		private readonly string _serverTags;

		/// <inheritdoc/>
		public override string ServicePath => "/Telrario/api/ng/servers/";

		/// <inheritdoc/>
		public override bool RequiresPreflight => false;

		public ServerRequest(IRequestServerInfo serverInfo, IConfiguration config) : base(serverInfo)
		{
			_version = VersionUtil.CurrentVersion.ToString();
			_serverTags = config.GetStringValue("server.tags");
			ServerEnvironment environment = config.GetServerEnvironmentValue("server.environment");
			// NONE is mapped to null so the startup body carries no environment at all rather than
			// the NONE member.
			_environment = environment == ServerEnvironment.NONE ? null : (ServerEnvironment?)environment;
		}

		/// <inheritdoc/>
		public override AgentStartupRequest GetRequestModel()
		{
			var serverBody = new AgentStartupRequest
			{
				Version = _version,
				Environment = _environment,
				Tags = _serverTags
			};

			// The lambda defers building the message string until the logger actually needs it.
			Logger.Info(() => $"Sending server startup with environment = {serverBody.Environment}, version = {serverBody.Version}, tags = {serverBody.Tags}");
			return serverBody;
		}

		/// <inheritdoc/>
		public override TeamServerResponse ProcessHttpResponse(TelrarioHttpResponseMessage response) => ProcessHttpResponseAsync(response).GetAwaiter().GetResult();

		/// <inheritdoc/>
		public override async Task<TeamServerResponse> ProcessHttpResponseAsync(TelrarioHttpResponseMessage response)
		{
			var telrarioResponse = new TeamServerResponse(response.StatusCode, response.ReasonPhrase, response.RequestUri);
			var status = response.StatusCode;

			if (status == HttpStatusCode.OK)
			{
				telrarioResponse.Status = ResponseStatus.Success;
				// Resetting the timestamp here means a later ServerActivityRequest measures its
				// elapsed time from this startup reply.
				Server.ServerActivityLastUpdate = DateTime.Now;
				var serverConfigJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

				Logger.Info(() => "Received Server Config from Examplesoft for " + Server.ServerName + " - '" + Server.ServerPath + "' ");
				Logger.Trace(() => "Server data: " + serverConfigJson);

				telrarioResponse.ResponseBody = serverConfigJson;

				// The config is parsed from the same string stored as ResponseBody, so callers can
				// reach both the raw and the typed form.
				telrarioResponse.TsObject =
					JsonUtil.DeserializeObject<ServerFeatureConfig>(telrarioResponse.ResponseBody);
			}
			else if (status == HttpStatusCode.RequestTimeout)
			{
				// Only 408 is flagged for a retry. Other codes besides 200 keep whatever status
				// the response was created with.
				telrarioResponse.Status = ResponseStatus.RetryNeeded;
			}

			// This runs after the status branches, so a code flagged as an authentication error
			// always ends as AuthenticationError.
			if (HttpResponseHelper.IsAuthenticationError(response.StatusCode))
				telrarioResponse.Status = ResponseStatus.AuthenticationError;

			return telrarioResponse;
		}

		/// <summary>
		/// Method to pre-JIT DTM deserialization.
		/// </summary>
		[PreJit]
		public static void PreJit()
		{
			// Serializing a default config and parsing it back exercises both directions of the
			// JSON path for this type.
			JsonUtil.DeserializeObject<ServerFeatureConfig>(JsonUtil.SerializeObject(new ServerFeatureConfig()));
		}
	}
}
