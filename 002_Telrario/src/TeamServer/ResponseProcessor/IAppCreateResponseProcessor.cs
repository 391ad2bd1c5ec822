using Telrario.Common.TeamServerMessages.AppCreate;

namespace Telrario.TeamServer.ResponseProcessor
{
    public interface IAppCreateResponseProcessor
    {
        AppCreationSettings Process(SensorsApplicationInfo app, TeamServerResponse tsResponse);
    }
}
