using Telrario.Common.Configurations.Internals.Models;

namespace Telrario.Common.Configurations.Internals
{
    /// <summary>
    /// Builds every spelling of a key, one per dialect.
    /// </summary>
    public interface ITranslationBuilder
    {
        Translation Build(string key);
    }
}
