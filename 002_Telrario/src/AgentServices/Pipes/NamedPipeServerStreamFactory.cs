using System;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Telrario.AgentServices.Pipes
{
    /// <summary>
    /// Creates message-mode, asynchronous server pipes on a fixed name with 512-byte in and out
    /// buffers.
    /// </summary>
    public class NamedPipeServerStreamFactory : INamedPipeServerStreamFactory
    {
        private readonly PipeSecurity _pipeSecurity;

        public NamedPipeServerStreamFactory()
        {
            // The sensors run inside IIS worker processes under their pools' accounts, so every
            // authenticated account may read and write the pipe.
            _pipeSecurity = new PipeSecurity();
            _pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow));
        }

        public INamedPipeServerStreamWrapper Create()
        {
            // The name must match both the agent side and the name logged by NamedPipeServer on
            // broken-pipe errors.
            NamedPipeServerStream rawStream;
            try
            {
                rawStream = new NamedPipeServerStream(
                "TelrarioNamedPipe_637EA7BA", 
                PipeDirection.InOut, 
                NamedPipeServerStream.MaxAllowedServerInstances, 
                PipeTransmissionMode.Message, 
                PipeOptions.Asynchronous, 
                512, 
                512, 
                _pipeSecurity,
                HandleInheritability.None);
            }
            catch (PlatformNotSupportedException)
            {
                // Pipes without Windows (Mono on Unix) have neither message mode nor pipe
                // security: a byte-mode pipe carries the same framed messages.
                rawStream = new NamedPipeServerStream("TelrarioNamedPipe_637EA7BA", PipeDirection.InOut,
                    NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 512, 512);
            }
            return new NamedPipeServerStreamWrapper(rawStream);
        }
    }
}
