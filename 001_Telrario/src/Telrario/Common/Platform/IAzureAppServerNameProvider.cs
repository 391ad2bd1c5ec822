/*
 * Contract with a single method that returns a server name as a string.
 */
namespace Telrario.Common.Platform
{
    public interface IAzureAppServerNameProvider
    {
        string GetServerName();
    }
}
