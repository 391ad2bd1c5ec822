using NLog;
using Telrario.Common.Logs;
using Telrario.TeamServer.Requests;

namespace Telrario.TeamServer.Logs
{
    public class ClientLogger : IClientLogger
    {
        private static readonly ILogger Logger = NLogManager.CreateLogger("ClientLogger");

        public void LogTraceFate(TeamServerBaseRequest request, string ruleId)
        {
            Logger.Debug(() => $"Finding for rule '{ruleId}' in application '{request.Application?.AppName}': {request.Fate}");
        }
    }
}
