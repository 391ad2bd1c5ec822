namespace Telrario.Common.Configurations
{
    /// <summary>
    /// Which agents accept a configuration key (see <see cref="ConfigKeyAttribute"/>).
    /// </summary>
    public enum AgentsSupported
    {
        Both,
        NetFrameworkOnly,
        NetFrameworkInstalledOnly,
        NetCoreOnly
    }
}
