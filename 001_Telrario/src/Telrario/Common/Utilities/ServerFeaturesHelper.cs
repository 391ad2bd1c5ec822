using Telrario.Common.TeamServerMessages.ServerStartup;
using Telrario.Common.TeamServerMessages.Protect;

namespace Telrario.Common.Utilities
{
    /// <summary>
    /// Additional static methods to operate on FeatureConfig.
    /// </summary>
    public static class ServerFeaturesHelper
    {
        /// <summary>
        /// Compare the incoming FeatureConfig to the existing one to determine if there has been a change that affects the agent.
        /// Changes to the enabled state of Assess or Protect, to Sanitizers, Validators or to the Inventory feature cause an application to restart.
        /// </summary>
        /// <param name="featureConfig">The old configuration of the application.</param>
        /// <param name="newConfig">The new configuration of the application. We are checking this configuration for differences.</param>
        /// <returns>Whether the application needs to restart based on the new configuration.</returns>
        public static bool DoesServerChangeRequireAppRestart(Features featureConfig, Features newConfig)
        {
            //without both configurations there is nothing to compare
            if (featureConfig == null || newConfig == null)
            {
                // With either configuration missing, no restart is ever requested.
                return false;
            }

            //if there is a difference in the protect or assess features, restart
            if (featureConfig.Assess?.Enabled != newConfig.Assess?.Enabled || featureConfig.Protect?.Enabled != newConfig.Protect?.Enabled)
            {
                // Null-propagation makes a missing Assess or Protect section compare as null, so
                // going from absent to a section with Enabled false also counts as a change.
                return true;
            }

            // Sanitizer and validator lists are compared only when the old configuration has an
            // Assess section; when it had none, only the Enabled comparison above applies.
            if (featureConfig.Assess != null && !CollectionUtil.IsSameList(featureConfig.Assess.Sanitizers, newConfig.Assess?.Sanitizers))
            {
                return true;
            }
            
            if (featureConfig.Assess != null && !CollectionUtil.IsSameList(featureConfig.Assess.Validators, newConfig.Assess?.Validators))
            {
                return true;
            }

            // Inventory uses its own Equals; a missing old Inventory never forces a restart, even
            // when the new configuration adds one.
            if (featureConfig.Inventory != null && !featureConfig.Inventory.Equals(newConfig.Inventory))
            {
                return true;
            }

            return false;
        }
    }
}
