using Telrario.AgentServices.Pipes.Responses;

namespace Telrario.AgentServices.Pipes.Messages
{
    public interface IAppChildDirectoriesRequestHandler
    {
        AppChildDirectoriesResponse GetResponse(string path);
    }
}
