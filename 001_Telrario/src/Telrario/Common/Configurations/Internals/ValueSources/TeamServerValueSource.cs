/*
 * Holds the latest app-creation settings and announces each replacement through SourceChanged.
 */
using Telrario.Common.Logs;
using Telrario.Common.TeamServerMessages.AppCreate;
using System.Diagnostics.CodeAnalysis;
using Telrario.Common.Configurations.Internals.Helpers;
using Telrario.Common.Configurations.Internals.Models;

namespace Telrario.Common.Configurations.Internals.ValueSources
{
    public class TeamServerValueSource : ValueSource, ITeamServerValueSource
    {
        public AppCreationSettings AppCreationSettings { get; private set; }

        public void UpdateAppCreationSettings(AppCreationSettings appCreationSettings)
        {
            // The previous settings are captured before the swap, so listeners receive them in the
            // event arguments while the source already holds the new value.
            var oldSettings = AppCreationSettings;
            AppCreationSettings = appCreationSettings;
            OnSourceChanged(new AppCreationSettingsChangedEventArgs(oldSettings));
        }
    }

    /// <summary>
    /// Event arguments carrying the settings that were replaced; null on the first update.
    /// </summary>
    public class AppCreationSettingsChangedEventArgs : SourceChangedEventArgs
    {
        public AppCreationSettings OldSettings { get; }

        public AppCreationSettingsChangedEventArgs(AppCreationSettings oldSettings)
        {
            OldSettings = oldSettings;
        }
    }
}
