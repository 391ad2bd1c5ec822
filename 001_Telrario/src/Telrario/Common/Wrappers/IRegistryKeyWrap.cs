/*
 * Disposable registry key that lists subkey names, reads a value with a fallback default and opens
 * a subkey as another disposable key.
 */
namespace Telrario.Common.Wrappers
{
    using System;

    public interface IRegistryKeyWrap : IDisposable
    {
        string[] GetSubKeyNames();

        object GetValue(string valueName, object defaultValue);

        IRegistryKeyWrap OpenSubKey(string keyName);
    }
}
