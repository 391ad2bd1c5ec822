using System;

namespace Telrario.Common.TeamServerMessages.ServerFeatures
{
    /// <summary>
    /// Raised when a server's feature configuration changes.
    /// </summary>
    public class FeatureConfigUpdatedArgs : EventArgs
    {
    }
}
