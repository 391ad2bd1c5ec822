using System.Collections.Generic;
using System.IO;
using YamlDotNet.RepresentationModel;

namespace Telrario.Common.Configurations.Utilities
{
    /// <summary>
    /// Reads a YAML configuration file into flattened dotted keys.
    /// </summary>
    public interface IYamlParser
    {
        /// <param name="stream">The file's content.</param>
        /// <param name="parseResult">The parsed YAML as the parser produced it.</param>
        /// <returns>The settings by key ("agent.logger.level"); throws when the text is not valid YAML.</returns>
        IDictionary<string, YamlSetting> Parse(Stream stream, out YamlStream parseResult);
    }
}
