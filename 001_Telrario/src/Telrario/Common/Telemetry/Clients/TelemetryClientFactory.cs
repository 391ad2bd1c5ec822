/*
 * Builds telemetry clients whose base address comes from an environment variable or a built-in
 * default, and whose User-Agent names the runtime kind and agent version. Create assigns UserAgent
 * right after building the client, so every request it sends carries that header.
 */
using System.Net.Http;
using Telrario.Common.Utilities;
using Telrario.Common.Wrappers;
using RestEase;

namespace Telrario.Common.Telemetry.Clients
{
    public class TelemetryClientFactory : ITelemetryClientFactory
    {
        private const string TelemetryUri = "https://telemetry.vendor.example";
        /// <summary>
        /// Points the client at another endpoint (e.g. a local one) instead of TelemetryUri.
        /// </summary>
        public const string TelemetryUrlEnvironmentVariableName = "TELRARIO_AGENT_TELEMETRY_URL";
        private const string FrameworkUserAgent = "TelrarioNetFrameworkAgent";
        private const string CoreUserAgentName = "TelrarioNetCoreAgent";

        private readonly IRuntimeUtil _runtimeUtil;
        private readonly IEnvironmentWrap _environmentWrap;

        public TelemetryClientFactory(IRuntimeUtil runtimeUtil, IEnvironmentWrap environmentWrap)
        {
            _runtimeUtil = runtimeUtil;
            _environmentWrap = environmentWrap;
        }

        /// <inheritdoc />
        public ITelemetryClient Create()
        {
            // The default address is used only when the environment variable lookup returns null.
            var client = RestClient.For<ITelemetryClient>(_environmentWrap.GetEnvironmentVariable(TelemetryUrlEnvironmentVariableName) ?? TelemetryUri);
            client.UserAgent = GetUserAgent();
            return client;
        }

        private string GetUserAgent()
        {
            // The NetCore flag picks between the two agent names, so one build reports differently
            // on each runtime.
            var agentName = _runtimeUtil.NetCore ? CoreUserAgentName : FrameworkUserAgent;
            // The result has the form agentName/version, for example TelrarioNetCoreAgent followed
            // by a slash and VersionUtil.CurrentVersion.
            return $"{agentName}/{VersionUtil.CurrentVersion}";
        }
    }
}
