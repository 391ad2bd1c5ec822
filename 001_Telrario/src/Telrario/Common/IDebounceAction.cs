using System;

namespace Telrario.Common
{
    /// <summary>
    /// Each Invoke restarts the wait; the action runs once, on a pool thread, when no Invoke came
    /// for the wait. Dispose cancels a pending run.
    /// </summary>
    public interface IDebounceAction : IDisposable
    {
        void Invoke();
    }
}
