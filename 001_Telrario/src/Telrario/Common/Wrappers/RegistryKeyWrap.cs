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
            // OpenSubKey returns null for a missing key, and then null is returned rather than a
            // wrapper around it, as callers check.
            var subKey = _registryKey.OpenSubKey(keyName);
            return subKey != null ? new RegistryKeyWrap(subKey) : null;
        }

        public void Dispose()
        {
            _registryKey.Dispose();
        }
    }
}
