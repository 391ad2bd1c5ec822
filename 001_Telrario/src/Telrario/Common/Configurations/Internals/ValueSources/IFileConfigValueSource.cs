namespace Telrario.Common.Configurations.Internals.ValueSources
{
    /// <summary>
    /// The settings of the YAML configuration file.
    /// </summary>
    public interface IFileConfigValueSource : IValueSource
    {
        string ResolvedFileLocation { get; }

        bool TryGetValue(string key, out string value);
    }
}
