using System.Net;

namespace Telrario.TeamServer.Utilities
{
    /// <summary>
    /// Reads the TLS versions the agent may use with the team server (api.tls_versions).
    /// </summary>
    public interface ITlsConfigHelper
    {
        TlsConfig Get();
    }

    public class TlsConfig
    {
        /// <summary>
        /// False when the setting is empty or not recognised; Protocol should then be left alone.
        /// </summary>
        public bool IsSetAndValid { get; set; }

        public SecurityProtocolType Protocol { get; set; }
    }
}
