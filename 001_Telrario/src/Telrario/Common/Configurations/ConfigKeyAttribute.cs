using System;

namespace Telrario.Common.Configurations
{
    /// <summary>
    /// Provides metadata about key being used by the Agent.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ConfigKeyAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigKeyAttribute"/> class.
        /// </summary>
        /// <param name="description">The key description.</param>
        /// <param name="type">The key type.</param>
        public ConfigKeyAttribute(string description, Type type)
        {
            // The description and type stay fixed; the remaining metadata is set through named
            // arguments on the attribute usage.
            Description = description;
            Type = type;
        }

        /// <summary>
        /// The key description.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// The key type.
        /// </summary>
        public Type Type { get; }

        /// <summary>
        /// Which agents support this key.
        /// </summary>
        public AgentsSupported AgentsSupported { get; set; }

        /// <summary>
        /// List of supported values.
        /// </summary>
        public string[] SupportedValues { get; set; }

        /// <summary>
        /// The minimum version of the .NET agent (that relies on <see cref="FrameworkAgent"/>) in which this field is supported (e.g 1.2.3).
        /// </summary>
        public string SupportedAfterFramework { get; set; } = "19.1.3";

        /// <summary>
        /// The minimum version of the .NET Core agent (that relies on <see cref="CoreAgent"/>) in which this field is supported (e.g 1.2.3).
        /// </summary>
        public string SupportedAfterCore { get; set; } = "1.0.0";
    }
}
