namespace Telrario.AgentServices.Pipes.Security
{
    public interface IPrivilegeHelper
    {
        bool AddGlobalPrivilege();
    }
}
