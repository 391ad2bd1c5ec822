using System.Collections.Generic;

namespace Telrario.AgentServices.AppManager.ServerApiWrapper
{
    public interface ISite
    {
        string Name { get; }

        IEnumerable<IApplication> Applications { get; }
    }
}
