namespace Telrario.Common.Configurations.Internals.ValueSources
{
    /// <summary>
    /// The settings of the telrario.override file, which win over every other source.
    /// </summary>
    public interface IOverrideFileValueSource : IValueSource
    {
        bool TryGetValue(string key, out string value);
    }
}
