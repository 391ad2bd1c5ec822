namespace Telrario.Common.TeamServerMessages.AppCreate
{
    /// <summary>
    /// The mode of a Protect rule; configured as `off`, `monitor`, `block` or `block_at_perimeter`.
    /// </summary>
    public enum ProtectionMode
    {
        OFF,
        MONITORING,
        BLOCKING,
        BLOCK_AT_PERIMETER
    }
}
