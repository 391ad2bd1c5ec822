using System.Collections.Generic;

namespace Telrario.Common.Configurations.Internals.Translators
{
    /// <summary>
    /// Spells a configuration key the way one dialect (one kind of source) writes it.
    /// </summary>
    public interface ITranslator
    {
        KeyDialect Dialect { get; }

        IEnumerable<string> TranslateKey(string originalKey);
    }
}
