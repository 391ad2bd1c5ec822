/*
 * Each call builds a separate DebounceAction with its own timer, which the caller must dispose.
 */
using System;

namespace Telrario.Common
{
    /// <inheritdoc />
    public class DebounceFactory : IDebounceFactory
    {
        public IDebounceAction Create(Action action, int milliseconds) => new DebounceAction(action, milliseconds);
    }
}
