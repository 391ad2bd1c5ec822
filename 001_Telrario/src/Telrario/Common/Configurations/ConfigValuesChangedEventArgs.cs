using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrario.Common.Configurations
{
    /// <summary>
    /// The keys whose values changed when a configuration source changed.
    /// </summary>
    public class ConfigValuesChangedEventArgs : EventArgs
    {
        public ConfigValuesChangedEventArgs(List<string> changedValueKeys)
        {
            ChangedValueKeys = changedValueKeys ?? new List<string>();
        }

        public List<string> ChangedValueKeys { get; }

        public bool ChangedContainsAny(params string[] keys) => keys.Any(key => ChangedValueKeys.Contains(key, StringComparer.OrdinalIgnoreCase));
    }
}
