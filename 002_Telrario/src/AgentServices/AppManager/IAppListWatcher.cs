using System;

namespace Telrario.AgentServices.AppManager
{
    /// <summary>
    /// Watches a source of the server's application list and tells when the list may have changed.
    /// </summary>
    public interface IAppListWatcher
    {
        /// <summary>
        /// Raised when the list may have changed; the handler re-reads it.
        /// </summary>
        event EventHandler PotentialAppListChange;

        /// <summary>
        /// Begins watching.
        /// </summary>
        void Start();
    }
}
