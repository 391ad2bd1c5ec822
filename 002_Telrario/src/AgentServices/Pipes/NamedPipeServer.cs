/*
 * Runs a loop that accepts one client at a time on a named pipe, reads a typed message, and either
 * writes a reply back or hands the message off to run in the background. Start first asks the
 * helper to add a privilege; a failed attempt is retried on a later Start call, a successful one
 * is not. One pipe instance is reused across connections and disconnected after each message so
 * the next client can connect. The pipe is rebuilt only after an error with the one HRESULT the
 * catch checks for. Stop and cancellation both end the loop by clearing the shared running flag.
 */
using Telrario.AgentServices.Pipes.Security;
using Telrario.Common.Logs;
using Telrario.Common.SensorsMessages;
using NLog;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Telrario.AgentServices.Pipes
{
    public class NamedPipeServer : INamedPipeServer
    {
        private static readonly ILogger Logger = NLogManager.CreateLogger(nameof(NamedPipeServer));
        private readonly IMessageProcessor _messageProcessor;
        private readonly IMessageReader _messageReader;
        private readonly INamedPipeServerStreamFactory _pipeFactory;
        private readonly IPrivilegeHelper _privilegeHelper;
        /// <summary>
        /// Read by the loop at the top of each pass and cleared by Stop, by cancellation or by a
        /// cancelled wait.
        /// </summary>
        private bool _isRunning;
        private bool _privilegeSet;

        public NamedPipeServer(IMessageProcessor messageProcessor, IMessageReader messageReader, INamedPipeServerStreamFactory pipeFactory, IPrivilegeHelper privilegeHelper)
        {
            _messageProcessor = messageProcessor;
            _messageReader = messageReader;
            _pipeFactory = pipeFactory;
            _privilegeHelper = privilegeHelper;
        }

        public async Task Start(CancellationToken cancellationToken)
        {
            if (!_privilegeSet)
            {
                _privilegeSet = _privilegeHelper.AddGlobalPrivilege();
                Logger.Debug($"Set Privileges for Named Pipe Communication:{_privilegeSet}");
            }
            _isRunning = true;
            INamedPipeServerStreamWrapper namedPipe = null;
            try
            {
                while (_isRunning)
                {
                    // The pipe is created here, on demand, so a fresh one replaces a pipe dropped
                    // after the broken-pipe error below.
                    if (namedPipe == null)
                    {
                        namedPipe = _pipeFactory.Create();
                    }
                    // Checked after creation, so a pipe made on this pass is still closed by the
                    // finally block.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        _isRunning = false;
                        break;
                    }

                    try
                    {
                        await ListenForMessage(namedPipe, cancellationToken);
                    }
                    catch (OperationCanceledException) {
                        _isRunning = false;
                    }
                    catch (Exception e)
                    {
                        // Any other exception is only logged, and the same pipe is reused on the
                        // next pass.
                        var hresult = Marshal.GetHRForException(e);
                        if (hresult == -2147024664) 
                        { //   The pipe is being closed
                            Logger.Warn("Exception caught opening broken pipe operation for connection [{0}]. Error:{1}. HRESULT: 0x{2:X}. Attempting to close stream.", "TelrarioNamedPipe_637EA7BA", e.Message, hresult);
                            // Disconnecting a pipe that is already breaking can throw
                            // InvalidOperationException, which is ignored so the pipe is still
                            // closed and dropped.
                            try {
                                if (namedPipe.IsConnected)
                                {
                                    namedPipe.Disconnect();
                                }

                            } catch (InvalidOperationException) { }
                            namedPipe.Close();
                            namedPipe.Dispose();
                            namedPipe = null;
                        }
                        else
                        {
                            Logger.Info(e, "Unexpected error listening on named pipe.");
                        }
                    }

                    try
                    {
                        // Every pass ends with a disconnect, whether the message succeeded or not,
                        // so the same server instance can wait for the next client.
                        if (namedPipe != null && namedPipe.IsConnected)
                        {
                            namedPipe.Disconnect();
                        }
                    }
                    catch (InvalidOperationException)
                    { }
                }
            }
            finally
            {
                // Null here only if the broken-pipe branch dropped the pipe and no new one was
                // made before the loop ended.
                if (namedPipe != null)
                {
                    namedPipe.Close();
                    namedPipe.Dispose();
                }
            }
        }

        /// <summary>
        /// Waits for a client, then reads the type and then the body. An Unknown type or an empty
        /// body returns with nothing sent, and Start disconnects the client.
        /// </summary>
        public async Task ListenForMessage(INamedPipeServerStreamWrapper namedPipe, CancellationToken cancellationToken)
        {
            await namedPipe.WaitForConnectionAsync(cancellationToken);
            var pipeStream = namedPipe.GetStream();

            var messageType = await _messageReader.ReadType(pipeStream);
            if (messageType == PipeMessageType.Unknown)
            {
                return;
            }

            var messageBytes = await _messageReader.ReadBody(pipeStream);
            if (messageBytes.Length == 0)
            {
                return;
            }

            if (DoesMessageRequireResponse(messageType))
            {
                var response = _messageProcessor.GetResponse(messageType, messageBytes);
                namedPipe.Write(response, 0, response.Length);
                namedPipe.Flush();
                // Waits until the client has read the reply, so Start's disconnect does not
                // discard it.
                namedPipe.WaitForPipeDrain();
            }
            else
            {
                // Handed off so the pipe is free again at once; the result and any exception of
                // this task are not awaited here.
                _ = Task.Run(() => _messageProcessor.ProcessMessage(messageType, messageBytes), cancellationToken);
            }
        }

        private bool DoesMessageRequireResponse(PipeMessageType messageType)
        {
            // Only this one type is answered; every other known type is processed in the
            // background.
            return messageType == PipeMessageType.RequestChildDirectories;
        }

        /// <summary>
        /// Does not cancel a pending wait for a client, so the loop ends only after the current
        /// connection finishes.
        /// </summary>
        public void Stop()
        {
            _isRunning = false;
        }
    }
}
