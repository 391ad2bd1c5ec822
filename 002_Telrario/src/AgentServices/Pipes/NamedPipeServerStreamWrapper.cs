/*
 * Puts a NamedPipeServerStream behind INamedPipeServerStreamWrapper, so NamedPipeServer works only
 * through that interface. Every member forwards straight to the one wrapped stream.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace Telrario.AgentServices.Pipes
{
    public class NamedPipeServerStreamWrapper : INamedPipeServerStreamWrapper
    {
        private readonly NamedPipeServerStream _stream;

        public NamedPipeServerStreamWrapper(NamedPipeServerStream stream)
        {
            _stream = stream;
        }

        public bool IsConnected => _stream.IsConnected;

        public void Close()
        {
            _stream.Close();
        }

        public void Disconnect()
        {
            _stream.Disconnect();
        }

        public void Dispose()
        {
            _stream.Dispose();
        }

        public Task WaitForConnectionAsync(CancellationToken cancellationToken)
        {
            return _stream.WaitForConnectionAsync(cancellationToken);
        }

        public Stream GetStream()
        {
            // Returns the wrapped stream itself, so the reader's reads and this wrapper's Write
            // and Disconnect all act on the same pipe.
            return _stream;
        }

        public void Write(byte[] messageBytes, int offset, int count)
        {
            _stream.Write(messageBytes, offset, count);
        }

        public void Flush()
        {
            _stream.Flush();
        }

        /// <summary>
        /// Blocks until the client has read everything written. Only PlatformNotSupportedException
        /// is swallowed, so other failures still reach the caller.
        /// </summary>
        public void WaitForPipeDrain()
        {
            try
            {
                _stream.WaitForPipeDrain();
            }
            catch (PlatformNotSupportedException)
            {
                // Pipes without Windows (Mono on Unix) cannot wait; the flushed reply is already
                // in the client's socket and survives the disconnect.
            }
        }
    }
}
