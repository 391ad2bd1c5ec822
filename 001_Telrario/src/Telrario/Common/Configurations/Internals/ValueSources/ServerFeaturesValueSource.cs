using Telrario.Common.Configurations.Internals.Helpers;
using Telrario.Common.TeamServerMessages.ServerStartup;
using System.Diagnostics.CodeAnalysis;

namespace Telrario.Common.Configurations.Internals.ValueSources
{
    public class ServerFeaturesValueSource : ValueSource, IServerFeaturesValueSource
    {
        private Features _serverFeatures;

        /// <summary>
        /// Update the ServerFeatures and raise a change event for affected config keys.
        /// </summary>
        public void UpdateServerFeatures(Features serverFeatures)
        {
            // Assign before raising the event so listeners that re-query see the new features.
            _serverFeatures = serverFeatures;
            OnSourceChanged();
        }

        /// <summary>
        /// Try to get a value using the current(!) ServerFeatures object.
        /// </summary>
        public bool TryGetValue(string key, [NotNullWhen(true)] out string value)
        {
            // Reads the field once so a concurrent UpdateServerFeatures cannot swap it mid-check;
            // the mapper receives the same local copy that was null-checked.
            var localServerFeatures = _serverFeatures;
            if (localServerFeatures != null 
                && SettingToConfigMapper.TryGetServerSettingForConfigKey(key, localServerFeatures, out var serverSetting)
                && serverSetting != null)
            {
                value = serverSetting;
                return true;
            }

            value = null;
            return false;
        }
    }
}
