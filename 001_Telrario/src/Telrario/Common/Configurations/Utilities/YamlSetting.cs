namespace Telrario.Common.Configurations.Utilities
{
    /// <summary>
    /// One setting of a YAML file under its flattened dotted key; a parent node has a null Value.
    /// </summary>
    public class YamlSetting
    {
        public YamlSetting(string key, string value, int line, int keyColumn)
        {
            Key = key;
            Value = value;
            Line = line;
            KeyColumn = keyColumn;
        }

        public string Key { get; }

        public string Value { get; }

        public int Line { get; }

        public int KeyColumn { get; }
    }
}
