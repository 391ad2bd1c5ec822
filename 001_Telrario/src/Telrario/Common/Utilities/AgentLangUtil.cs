/*
 * Picks the agent's language label from the runtime check on each call: ".NET" when the runtime is
 * not .NET Core, otherwise "dotnet-core".
 */
namespace Telrario.Common.Utilities
{
    public class AgentLangUtil : IAgentLangUtil
    {
        const string AppLanguageNetFramework = ".NET";
        const string AppLanguageNetCore = "dotnet-core";

        private readonly IRuntimeUtil _runtimeUtil;

        public AgentLangUtil(IRuntimeUtil runtimeUtil)
        {
            _runtimeUtil = runtimeUtil;
        }

        public string GetAgentLanguage()
        {
            return !_runtimeUtil.NetCore ? AppLanguageNetFramework : AppLanguageNetCore;
        }
    }
}
