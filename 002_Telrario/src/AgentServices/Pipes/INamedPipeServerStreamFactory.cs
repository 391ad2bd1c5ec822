namespace Telrario.AgentServices.Pipes
{
    public interface INamedPipeServerStreamFactory
    {
        INamedPipeServerStreamWrapper Create();
    }
}
