using System.IO;
using System.IO.Pipes;

namespace Telrario.AgentServices.Pipes
{
    /// <summary>
    /// Creates message-mode, asynchronous server pipes on a fixed name with 512-byte in and out
    /// buffers.
    /// </summary>
    public class NamedPipeServerStreamFactory : INamedPipeServerStreamFactory
    {
        private readonly PipeSecurity _pipeSecurity;
        public INamedPipeServerStreamWrapper Create()
        {
            // The name must match both the agent side and the name logged by NamedPipeServer on
            // broken-pipe errors.
            var rawStream = new NamedPipeServerStream(
                "TelrarioNamedPipe_637EA7BA", 
                PipeDirection.InOut, 
                NamedPipeServerStream.MaxAllowedServerInstances, 
                PipeTransmissionMode.Message, 
                PipeOptions.Asynchronous, 
                512, 
                512, 
                _pipeSecurity,
                HandleInheritability.None);
            return new NamedPipeServerStreamWrapper(rawStream);
        }
    }
}
