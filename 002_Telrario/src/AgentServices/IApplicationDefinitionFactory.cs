using Telrario.AgentServices.Model;

namespace Telrario.AgentServices
{
    public interface IApplicationDefinitionFactory
    {
        ApplicationDefinition CreateFromService(string siteName, string physicalPath, string virtualPath);
        string GetAppName(string physPath, string vPath, string siteName);
    }
}
