/*
 * Reads and writes registry values, with IsAvailable reporting whether the OS is Windows. The
 * default overloads pass a full key path to the static Registry methods, whose view follows the
 * process bitness. With useNativeRegistryHive they open HKEY_LOCAL_MACHINE in the view matching
 * the OS bitness, so keyName is relative to that hive and a 32-bit process on a 64-bit OS still
 * reaches the 64-bit keys.
 */
using System;
using Telrario.Common.Logs;
using Telrario.Common.Utilities;
using Microsoft.Win32;

namespace Telrario.Common.Wrappers
{
    public class RegistryWrap : IRegistryWrap
    {
        private readonly IRuntimeUtil _runtimeUtil;
        private readonly IEventLogger _eventLogger;

        public bool IsAvailable => _runtimeUtil.OsWindows;

        public RegistryWrap(IRuntimeUtil runtimeUtil, IEventLogger eventLogger)
        {
            _runtimeUtil = runtimeUtil;
            _eventLogger = eventLogger;
        }

        public object GetValue(string keyName, string valueName, object defaultValue)
        {
            return GetValue(keyName, valueName, defaultValue, false);
        }

        public object GetValue(string keyName, string valueName, object defaultValue, bool useNativeRegistryHive)
        {
            if (!useNativeRegistryHive)
            {
                // Registry.GetValue returns null, not defaultValue, when the key itself is
                // missing; defaultValue covers only a missing value.
                return Registry.GetValue(keyName, valueName, defaultValue);
            }
            else
            {
                // On a 64-bit OS this picks Registry64 whatever the process bitness; on a 32-bit
                // OS it picks Registry32.
                var registryView = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
                using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                {
                    using (var subKey = localKey.OpenSubKey(keyName, false))
                    {
                        if (subKey != null)
                        {
                            return subKey.GetValue(valueName, defaultValue);
                        }
                        // Only a missing key is logged here; a missing value is defaulted above.
                        _eventLogger.LogEvent(TelrarioLogLevel.Warning, $"Could not open registry key '{keyName}:{valueName}'.");
                        return defaultValue;
                    }
                }
            }
        }

        public bool SetValue(string keyName, string propertyName, object value)
        {
            return SetValue(keyName, propertyName, value, false);
        }

        public bool SetValue(string keyName, string propertyName, object value, bool useNativeRegistryHive)
        {
            if (!useNativeRegistryHive)
            {
                // Registry.SetValue creates a missing key, so this path reports true whenever it
                // does not throw.
                Registry.SetValue(keyName, propertyName, value);
                return true;
            }
            else
            {
                var registryView = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
                using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                {
                    using (var subKey = localKey.OpenSubKey(keyName, true))
                    {
                        if (subKey != null)
                        {
                            subKey.SetValue(propertyName, value);
                        }
                        // Unlike the default path, a missing key is not created: nothing is
                        // written and the result is false.
                        return subKey != null;
                    }
                }
            }
        }

        public IRegistryKeyWrap GetKey(string keyName)
        {
            // Always reads HKEY_LOCAL_MACHINE in the process's default view; the returned wrapper
            // holds the open key until disposed.
            var key = Registry.LocalMachine.OpenSubKey(keyName);
            if (key != null)
            {
                return new RegistryKeyWrap(key);
            }
            return null;
        }
    }
}
