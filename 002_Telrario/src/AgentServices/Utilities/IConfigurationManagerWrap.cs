using System.Collections.Specialized;
using System.Configuration;

namespace Telrario.AgentServices.Utilities
{
    public interface IConfigurationManagerWrap
    {
        NameValueCollection AppSettings { get; }
        object GetSection(string sectionName);
        void RefreshSection(string sectionName);
        IConfigurationWrap OpenMappedExeConfiguration(string path, ConfigurationUserLevel configurationUserLevel);
    }

    public interface IConfigurationWrap
    {
        AppSettingsSection AppSettings { get; }
    }
}
