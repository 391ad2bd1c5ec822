namespace Telrario.Common.Utilities
{
    /// <summary>
    /// Registered by <see cref="Registries.CommonRegistry"/>; nothing in this tree calls a member of it.
    /// </summary>
    public interface IDisableAgentPublisher
    {
    }
}
