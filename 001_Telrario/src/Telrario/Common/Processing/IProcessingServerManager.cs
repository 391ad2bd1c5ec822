/*
 * Contract for starting processing servers and later shutting them down.
 */
namespace Telrario.Common.Processing
{
    public interface IProcessingServerManager
    {
        void StartProcessing();

        void Shutdown();
    }
}
