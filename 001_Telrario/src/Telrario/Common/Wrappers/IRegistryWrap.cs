/*
 * Registry access by key name to read or write values, optionally choosing the native hive, and to
 * open keys; IsAvailable reports whether the registry can be used, and SetValue returns a bool
 * reporting the outcome.
 */
namespace Telrario.Common.Wrappers
{
    public interface IRegistryWrap
    {
        bool IsAvailable { get; }

        object GetValue(string keyName, string valueName, object defaultValue);

        object GetValue(string keyName, string valueName, object defaultValue, bool useNativeRegistryHive);

        bool SetValue(string keyName, string propertyName, object value);

        bool SetValue(string keyName, string propertyName, object value, bool useNativeRegistryHive);

        IRegistryKeyWrap GetKey(string keyName);
    }
}
