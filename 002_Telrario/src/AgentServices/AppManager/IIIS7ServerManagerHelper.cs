using Telrario.AgentServices.Model;

namespace Telrario.AgentServices.AppManager
{
    public interface IIIS7ServerManagerHelper
    {
        void DetectApplicationsOnIIS(ApplicationCollection apps);
        AppPoolInfo[] GetAppPoolsForReporting(ApplicationCollection apps);
    }
}
