using Telrario.Common.SensorsMessages;

namespace Telrario.AgentServices.Pipes
{
    public interface IMessageProcessor
    {
        byte[] GetResponse(PipeMessageType messageType, byte[] messageBytes);
        void ProcessMessage(PipeMessageType messageType, byte[] messageBytes);
    }
}
