using System.Net;

namespace Telrario.TeamServer.Utilities
{
    public static class HttpResponseHelper
    {
        /// <summary>
        /// True when the team server refused the agent's credentials (401).
        /// </summary>
        public static bool IsAuthenticationError(HttpStatusCode statusCode)
        {
            return statusCode == HttpStatusCode.Unauthorized;
        }
    }
}
