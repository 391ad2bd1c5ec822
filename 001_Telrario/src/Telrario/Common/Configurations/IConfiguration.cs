using System;
using System.Collections.Generic;
using Telrario.Common.Configurations.Internals.Models;

namespace Telrario.Common.Configurations
{
    /// <summary>
    /// The agent's settings, resolved from all configuration sources in their order.
    /// </summary>
    public interface IConfiguration
    {
        event EventHandler<ConfigValuesChangedEventArgs> ConfigChanged;

        IEnumerable<string> GetKeys();

        T GetValue<T>(string key);

        ConfigurationResult RequestValue(ConfigurationRequest request, bool logResolvesInTrace = true);

        bool IsCached(string key, Type format);
    }
}
