using System.Collections.Generic;

namespace Telrario.Common.Configurations.Internals.Translators
{
    /// <summary>
    /// The key as written in the YAML and override files ("agent.logger.level").
    /// </summary>
    public class CommonConfigTranslator : ITranslator
    {
        public KeyDialect Dialect => KeyDialect.Common;

        public IEnumerable<string> TranslateKey(string originalKey)
        {
            yield return originalKey;
        }
    }
}
