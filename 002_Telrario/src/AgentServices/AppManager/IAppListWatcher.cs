using System;

namespace Telrario.AgentServices.AppManager
{
    /// <summary>
    /// Tells when the server's list of applications may have changed, so that it can be read again.
    /// </summary>
    public interface IAppListWatcher
    {
        event EventHandler PotentialAppListChange;

        void Start();
    }
}
