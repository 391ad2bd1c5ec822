namespace Telrario.AgentServices.Pipes.Messages
{
    public interface IProfilerStatusMessageHandler
    {
        void Process(ProfilerStatusMessage message);
    }
}
