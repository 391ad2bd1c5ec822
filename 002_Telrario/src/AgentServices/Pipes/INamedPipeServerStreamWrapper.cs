using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Telrario.AgentServices.Pipes
{
    public interface INamedPipeServerStreamWrapper : IDisposable
    {
        bool IsConnected { get; }
        void Close();
        void Disconnect();
        Task WaitForConnectionAsync(CancellationToken cancellationToken);
        Stream GetStream();
        void Write(byte[] messageBytes, int offset, int count);
        void Flush();
        void WaitForPipeDrain();
    }
}
