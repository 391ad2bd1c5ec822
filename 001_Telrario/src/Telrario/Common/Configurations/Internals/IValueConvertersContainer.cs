using System;

namespace Telrario.Common.Configurations.Internals
{
    /// <summary>
    /// Turns a setting's text into the type a caller asks for.
    /// </summary>
    public interface IValueConvertersContainer
    {
        /// <summary>
        /// False when the text does not fit the type (for example a word where a number is expected).
        /// </summary>
        bool TryConvert(Type type, string value, out object result);

        object GetDefaultValue(Type type);
    }
}
