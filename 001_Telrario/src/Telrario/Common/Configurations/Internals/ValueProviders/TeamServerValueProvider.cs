/*
 * Answers configuration requests from the app-creation settings held by the team-server source.
 * Each Common-dialect spelling of the key is mapped through SettingToConfigMapper, and the first
 * spelling that maps to a setting is logged at trace level and returned.
 */
using Telrario.Common.Configurations.Internals.Helpers;
using Telrario.Common.Configurations.Internals.Models;
using Telrario.Common.Configurations.Internals.ValueSources;
using Telrario.Common.Logs;
using System.Diagnostics.CodeAnalysis;

namespace Telrario.Common.Configurations.Internals.ValueProviders
{
    public class TeamServerValueProvider : ValueProvider
    {
        private static readonly NLog.ILogger Logger = NLogManager.CreateLogger("TeamServerValueProvider");

        private readonly ITeamServerValueSource _source;

        public override int Order => 50;

        public override string FriendlyName => "team-server";

        public TeamServerValueProvider(ITeamServerValueSource source) : base(source)
        {
            _source = source;
        }

        public override ConfigurationResponse HandleRequest(ConfigurationRequest request)
        {
            foreach (var translatedDialect in request.GetDialect(KeyDialect.Common))
            {
                // The settings are read from the source on every iteration; while they are null,
                // no spelling can match and the result is not-found.
                var appCreationSettings = _source.AppCreationSettings;
                if (appCreationSettings != null)
                {
                    // When the mapper returns false for a spelling, the loop falls through to the
                    // next one.
                    if (SettingToConfigMapper.GetAppSettingForConfigKey(translatedDialect.Key, appCreationSettings, out var appCreationValue))
                    {
                        Logger.Trace(() => $"TeamServerValueProvider.HandleRequest - appCreationValue: {appCreationValue}");
                        return Handled(appCreationValue, translatedDialect);
                    }
                }
            }

            return NotFound();
        }
    }
}
