using Telrario.TeamServer.Requests;

namespace Telrario.TeamServer.Logs
{
    public interface IClientLogger
    {
        /// <summary>
        /// Records what became of a queued finding (its Fate) after preflight.
        /// </summary>
        void LogTraceFate(TeamServerBaseRequest request, string ruleId);
    }
}
