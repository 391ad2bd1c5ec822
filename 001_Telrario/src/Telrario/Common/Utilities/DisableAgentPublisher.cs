/*
 * An empty implementation of IDisableAgentPublisher, which declares no members.
 */
namespace Telrario.Common.Utilities
{
    public class DisableAgentPublisher : IDisableAgentPublisher
    {
    }
}
