/*
 * Wraps IConfiguration.GetValue<T> for four common types: string, bool, int and string array.
 */
namespace Telrario.Common.Configurations
{
    /// <summary>
    /// Typed shortcuts for reading a setting.
    /// </summary>
    public static class ConfigurationExtensions
    {
        public static string GetStringValue(this IConfiguration config, string key) => config.GetValue<string>(key);

        /// <summary>
        /// The value returned when a key is unset or cannot be converted comes from the
        /// IConfiguration implementation, not from these wrappers.
        /// </summary>
        public static bool GetBoolValue(this IConfiguration config, string key) => config.GetValue<bool>(key);

        public static int GetIntValue(this IConfiguration config, string key) => config.GetValue<int>(key);

        public static string[] GetStringArrayValue(this IConfiguration config, string key) => config.GetValue<string[]>(key);
    }
}
