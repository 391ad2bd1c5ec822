/*
 * Declares one lookup returning the agent's language as a string.
 */
namespace Telrario.Common.Utilities
{
    public interface IAgentLangUtil
    {
        string GetAgentLanguage();
    }
}
