using System;

namespace Telrario.AgentServices.AppManager
{
    public interface IIISFullAppListWatcher : IDisposable
    {
        void Start();
    }
}
