using System.Net.Http;
using Telrario.Common.Utilities;
using RestEase;

namespace Telrario.Common.Telemetry.Clients
{
    public class TelemetryClientFactory : ITelemetryClientFactory
    {
        private const string TelemetryUri = "https://telemetry.vendor.example";
        private const string FrameworkUserAgent = "TelrarioNetFrameworkAgent";
        private const string CoreUserAgentName = "TelrarioNetCoreAgent";

        private readonly IRuntimeUtil _runtimeUtil;

        public TelemetryClientFactory(IRuntimeUtil runtimeUtil)
        {
            _runtimeUtil = runtimeUtil;
        }

        /// <inheritdoc />
        public ITelemetryClient Create()
        {
            var client = RestClient.For<ITelemetryClient>(TelemetryUri);
            client.UserAgent = GetUserAgent();
            return client;
        }

        private string GetUserAgent()
        {
            var agentName = _runtimeUtil.NetCore ? CoreUserAgentName : FrameworkUserAgent;
            return $"{agentName}/{VersionUtil.CurrentVersion}";
        }
    }
}
