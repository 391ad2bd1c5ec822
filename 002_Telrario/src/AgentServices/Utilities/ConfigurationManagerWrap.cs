/*
 * Exposes the static System.Configuration.ConfigurationManager through an instance that implements
 * IConfigurationManagerWrap, and each member forwards to the matching static call. Opening a
 * separate config file returns a small nested wrapper that exposes only that file's AppSettings.
 */
using System.Configuration;

namespace Telrario.AgentServices.Utilities
{
    public class ConfigurationManagerWrap : IConfigurationManagerWrap
    {
        private class ConfigurationWrap : IConfigurationWrap
        {
            private readonly Configuration _config;

            public ConfigurationWrap(Configuration config)
            {
                _config = config;
            }

            public AppSettingsSection AppSettings => _config.AppSettings;
        }

        public System.Collections.Specialized.NameValueCollection AppSettings => ConfigurationManager.AppSettings;

        public object GetSection(string sectionName)
        {
            return ConfigurationManager.GetSection(sectionName);
        }

        /// <summary>
        /// After this call, the next GetSection or AppSettings read for the named section reloads
        /// it from disk instead of using the cached copy.
        /// </summary>
        public void RefreshSection(string sectionName)
        {
            ConfigurationManager.RefreshSection(sectionName);
        }

        public IConfigurationWrap OpenMappedExeConfiguration(string path, ConfigurationUserLevel configurationUserLevel)
        {
            // The given path replaces the running executable's own config file, so the returned
            // configuration reads that file instead.
            var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = path };

            return new ConfigurationWrap(ConfigurationManager.OpenMappedExeConfiguration(fileMap, configurationUserLevel));
        }
    }
}
