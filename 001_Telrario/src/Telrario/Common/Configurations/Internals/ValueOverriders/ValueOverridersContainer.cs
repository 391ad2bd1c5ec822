/*
 * Turns the overriders passed in at construction into a fixed list, and every call returns that
 * same list in the order it was supplied.
 */
using System.Collections.Generic;
using System.Linq;

namespace Telrario.Common.Configurations.Internals.ValueOverriders
{
    /// <inheritdoc />
    public class ValueOverridersContainer : IValueOverridersContainer
    {
        private readonly IList<IValueOverrider> _overriders;

        public ValueOverridersContainer(IEnumerable<IValueOverrider> overriders)
        {
            // ToList enumerates the source once, so a lazy sequence is not re-run on each
            // GetOverrides call.
            _overriders = overriders.ToList();
        }

        public IEnumerable<IValueOverrider> GetOverrides() => _overriders;
    }
}
