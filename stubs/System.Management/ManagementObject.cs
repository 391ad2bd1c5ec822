// Stand-in for WMI's System.Management (Mono has none): see System.Management.csproj.
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementBaseObject : IDisposable
    {
        internal ManagementBaseObject(Dictionary<string, object> values)
        {
            Properties = new PropertyDataCollection(values);
        }

        public PropertyDataCollection Properties { get; }

        public object this[string propertyName] => Properties[propertyName].Value;

        /// <summary>
        /// This Dispose does nothing, whereas the real one releases the underlying WMI COM object.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(Dictionary<string, object> values) : base(values)
        {
        }
    }

    /// <summary>
    /// Like WMI, asking for a property the row does not carry throws ManagementException.
    /// </summary>
    public class PropertyDataCollection
    {
        private readonly Dictionary<string, object> _values;

        internal PropertyDataCollection(Dictionary<string, object> values)
        {
            _values = values;
        }

        public PropertyData this[string propertyName] => _values.TryGetValue(propertyName, out var value)
            ? new PropertyData(propertyName, value)
            : throw new ManagementException("Not found: " + propertyName);
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }
}
