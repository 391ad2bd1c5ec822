using Telrario.Common.Configurations.Internals.Helpers;

namespace Telrario.Common.Telemetry.Data.Getters
{
    /// <summary>
    /// Where the configuration file was found (e.g. the environment variable or the data
    /// directory), or "None".
    /// </summary>
    public class ConfigurationFileLocationSourceGetter
    {
        private readonly ConfigFileFinder _configFileFinder;

        public ConfigurationFileLocationSourceGetter(ConfigFileFinder configFileFinder)
        {
            _configFileFinder = configFileFinder;
        }

        public string GetConfigurationFileLocationSource()
        {
            return _configFileFinder.TryGetConfigFileLocationSource(out var source) ? source : "None";
        }
    }
}
