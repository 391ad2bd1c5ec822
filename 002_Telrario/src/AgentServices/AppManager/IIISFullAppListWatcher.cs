using System;

namespace Telrario.AgentServices.AppManager
{
    /// <summary>
    /// Keeps the full IIS server's application list current after the first detection.
    /// </summary>
    public interface IIISFullAppListWatcher : IDisposable
    {
        void Start();
    }
}
