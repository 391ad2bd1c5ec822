using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using YamlDotNet.Core;
using YamlDotNet.RepresentationModel;

namespace Telrario.Common.Configurations.Utilities
{
    /// <summary>
    /// Parses with YamlDotNet and flattens the document: nested mappings become dotted keys, each
    /// mapping also stands as a parent node with a null value, and a sequence becomes its items
    /// joined with commas.
    /// </summary>
    public class YamlParser : IYamlParser
    {
        public IDictionary<string, YamlSetting> Parse(Stream stream, out YamlStream parseResult)
        {
            parseResult = new YamlStream();
            using (var reader = new StreamReader(stream))
            {
                parseResult.Load(reader);
            }

            var settings = new Dictionary<string, YamlSetting>();
            var root = parseResult.Documents.FirstOrDefault()?.RootNode;
            switch (root)
            {
                case null:
                    break;
                case YamlMappingNode mapping:
                    AddMapping(settings, null, mapping);
                    break;
                // An empty document is a null scalar.
                case YamlScalarNode scalar when ToValue(scalar) == null:
                    break;
                default:
                    throw new YamlException(root.Start, root.End, "The configuration file's root must be a mapping of keys.");
            }

            return settings;
        }

        private static void AddMapping(IDictionary<string, YamlSetting> settings, string prefix, YamlMappingNode mapping)
        {
            foreach (var entry in mapping.Children)
            {
                var key = prefix == null ? ((YamlScalarNode)entry.Key).Value : prefix + "." + ((YamlScalarNode)entry.Key).Value;
                var line = (int)entry.Key.Start.Line;
                var column = (int)entry.Key.Start.Column;
                switch (entry.Value)
                {
                    case YamlMappingNode child:
                        settings[key] = new YamlSetting(key, null, line, column);
                        AddMapping(settings, key, child);
                        break;
                    case YamlSequenceNode sequence:
                        var items = sequence.Children.OfType<YamlScalarNode>().Select(ToValue).Where(x => x != null);
                        settings[key] = new YamlSetting(key, string.Join(",", items), line, column);
                        break;
                    case YamlScalarNode scalar:
                        settings[key] = new YamlSetting(key, ToValue(scalar), line, column);
                        break;
                }
            }
        }

        /// <summary>
        /// A plain empty, "~" or "null" scalar is YAML's null; quoted text is kept as written.
        /// </summary>
        private static string ToValue(YamlScalarNode scalar)
        {
            if (scalar.Style == ScalarStyle.Plain
                && (string.IsNullOrEmpty(scalar.Value) || scalar.Value == "~" || scalar.Value.Equals("null", StringComparison.OrdinalIgnoreCase)))
            {
                return null;
            }

            return scalar.Value;
        }
    }
}
