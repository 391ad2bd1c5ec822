namespace Telrario.AgentServices.Pipes.Messages
{
    public interface ITrayAppUpdateMessageHandler
    {
        void Process(TrayAppUpdateMessage message);
    }
}
