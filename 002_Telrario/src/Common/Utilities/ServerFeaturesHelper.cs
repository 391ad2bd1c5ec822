using Telrario.Common.TeamServerMessages.Protect;
using Telrario.Common.TeamServerMessages.ServerStartup;

namespace Telrario.Common.Utilities
{
    public static class ServerFeaturesHelper
    {
        /// <summary>
        /// Determines when a server configuration has changed in a way that requires a restart
        /// </summary>
        public static bool DoesServerChangeRequireAppRestart(Features featureConfig, Features newConfig)
        {
            // Restart when either config is null, an Assess or Protect enabled flag changes, the
            // sanitizer or validator lists differ by CollectionUtil.IsSameList, or Inventory is
            // not equal (two missing Inventory sections are equal).
            return featureConfig == null
                   || newConfig == null
                   || featureConfig.Assess?.Enabled != newConfig.Assess?.Enabled
                   || featureConfig.Protect?.Enabled != newConfig.Protect?.Enabled
                   || !CollectionUtil.IsSameList(featureConfig.Assess?.Sanitizers, newConfig.Assess?.Sanitizers)
                   || !CollectionUtil.IsSameList(featureConfig.Assess?.Validators, newConfig.Assess?.Validators)
                   || !(featureConfig.Inventory?.Equals(newConfig.Inventory) ?? newConfig.Inventory == null);
        }
    }
}
