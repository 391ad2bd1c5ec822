using System.Collections.Generic;

namespace Telrario.Common.Configurations.Internals.ValueOverriders
{
    /// <summary>
    /// The registered value overriders.
    /// </summary>
    public interface IValueOverridersContainer
    {
        IEnumerable<IValueOverrider> GetOverrides();
    }
}
