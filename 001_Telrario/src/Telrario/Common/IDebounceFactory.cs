using System;

namespace Telrario.Common
{
    /// <summary>
    /// Creates actions that run once a burst of calls has gone quiet.
    /// </summary>
    public interface IDebounceFactory
    {
        IDebounceAction Create(Action action, int milliseconds);
    }
}
