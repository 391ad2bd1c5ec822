/*
 * Wraps a WCF channel so that a using block can close it. Dispose aborts a faulted channel;
 * otherwise it closes the channel, and if closing fails it aborts and rethrows. In both cases it
 * then disposes the channel.
 */
using System;
using System.ServiceModel;

namespace QuanoBex.Model.ServiceCommClient
{
    public class RemoteClient<T> : IDisposable
    {
        public T Channel { get; private set; }
        private bool _disposed = false;

        public RemoteClient(T channel)
        {
            Channel = channel;
        }
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (Channel != null)
                    {
                        // Channels made by ChannelFactory implement IClientChannel, which supplies
                        // State, Close and Abort.
                        var clientChannel = Channel as IClientChannel;

                        // Calling Close on a faulted channel would throw, so the channel is
                        // aborted instead.
                        if (clientChannel.State == CommunicationState.Faulted)
                        {
                            clientChannel.Abort();
                        }
                        else
                        {
                            // Close can itself throw a communication or timeout exception; the
                            // channel is then aborted, and callers in PipeCommClient catch and
                            // wrap the exception.
                            try
                            {
                                clientChannel.Close();
                            }
                            catch (Exception)
                            {
                                clientChannel.Abort();
                                throw;
                            }
                        }
                        // If Close threw, this line and the flag below are skipped, so _disposed
                        // stays false.
                        clientChannel.Dispose();
                    }
                }
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
