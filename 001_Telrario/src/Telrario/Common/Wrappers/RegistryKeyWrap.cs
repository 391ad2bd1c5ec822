using Microsoft.Win32;

namespace Telrario.Common.Wrappers
{
    /// <summary>
    /// Owns the wrapped key; disposing the wrapper closes it.
    /// </summary>
    public class RegistryKeyWrap : IRegistryKeyWrap
    {
        private readonly RegistryKey _registryKey;

        public RegistryKeyWrap(RegistryKey registryKey)
        {
            this._registryKey = registryKey;
        }

        public string[] GetSubKeyNames()
        {
            return _registryKey.GetSubKeyNames();
        }

        public object GetValue(string valueName, object defaultValue)
        {
            return _registryKey.GetValue(valueName, defaultValue);
        }

        public IRegistryKeyWrap OpenSubKey(string keyName)
        {
            // OpenSubKey returns null for a missing key, and that null is wrapped as is, so later
            // calls on the result throw.
            return new RegistryKeyWrap(_registryKey.OpenSubKey(keyName));
        }

        public void Dispose()
        {
            _registryKey.Dispose();
        }
    }
}
