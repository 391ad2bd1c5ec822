namespace Telrario.Common.Configurations
{
    /// <summary>
    /// The spellings a configuration key can take in the different sources.
    /// </summary>
    public enum KeyDialect
    {
        Common,
        LegacyCommon,
        Environment,
        SystemConfiguration,
        LegacySystemConfiguration
    }
}
