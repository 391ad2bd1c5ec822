using System.Collections.Generic;

namespace Telrario.Common.Configurations.Internals.ValueSources
{
    /// <summary>
    /// The defaults the key catalog (<see cref="telrario"/>) states for keys whose unset value is
    /// not the type's default, consulted after every other source.
    /// </summary>
    public class DefaultValueSource : ValueSource
    {
        private static readonly IReadOnlyDictionary<string, string> Defaults = new Dictionary<string, string>
        {
            // "Only set this property if you want to turn off Telrario."
            [telrario.enable] = true.ToString(),
            // The logger needs a level, and a roll size and backup count above 0 (0 MB would roll the
            // file on every write).
            [telrario.agent.logger.level] = "INFO",
            [telrario.agent.logger.roll_size] = "100",
            [telrario.agent.logger.backups] = "10",
            [telrario.agent.dotnet.enable_file_based_app_watching] = true.ToString(),
            [telrario.agent.dotnet.enable_reading_request_body] = true.ToString(),
            [telrario.agent.dotnet.enable_protect_path_resolution] = true.ToString(),
            [telrario.agent.dotnet.enable_wrapped_tasks] = true.ToString(),
            [telrario.agent.dotnet.feature_flags.enable_il_maps] = true.ToString(),
            [telrario.agent.dotnet.feature_flags.enable_httprequest_locks] = true.ToString(),
        };

        public bool TryGetValue(string key, out string value) => Defaults.TryGetValue(key, out value);
    }
}
