namespace Telrario.AgentServices.Pipes.Security
{
    public interface IPrivilegeHelper
    {
        /// <summary>
        /// True when SeCreateGlobalPrivilege was enabled on this process.
        /// </summary>
        bool AddGlobalPrivilege();
    }
}
