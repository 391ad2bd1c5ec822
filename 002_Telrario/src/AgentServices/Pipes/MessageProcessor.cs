namespace Telrario.AgentServices.Pipes
{
    using System;
    using System.Text;
    using Common.Logs;
    using Common.Serialization;
    using Common.SensorsMessages;
    using Messages;
    using NLog;
    using Responses;

    public class MessageProcessor : IMessageProcessor
    {
        private static readonly ILogger Logger = NLogManager.CreateLogger(nameof(MessageProcessor));
        private readonly IAppChildDirectoriesRequestHandler _appChildDirectoriesRequestHandler;
        private readonly IProfilerStatusMessageHandler _profilerStatusHandler;
        private readonly ITrayAppUpdateMessageHandler _trayAppUpdateHandler;
        /// <summary>
        /// Four zero bytes, so a reply with no body still carries a length of zero for the reader
        /// on the other end.
        /// </summary>
        private readonly byte[] _responseWithNoBody = BitConverter.GetBytes(0);

        public MessageProcessor(
            IAppChildDirectoriesRequestHandler appChildDirectoriesRequestHandler,
            IProfilerStatusMessageHandler profilerStatusHandler,
            ITrayAppUpdateMessageHandler trayAppUpdateHandler)
        {
            _appChildDirectoriesRequestHandler = appChildDirectoriesRequestHandler;
            _trayAppUpdateHandler = trayAppUpdateHandler;
            _profilerStatusHandler = profilerStatusHandler;
        }

        /// <summary>
        /// Handles a <see cref="PipeMessageType"/> that requires a response to be sent back.
        /// </summary>
        /// <param name="messageType">The <see cref="PipeMessageType"/>.</param>
        /// <param name="messageBytes">
        /// The bytes from the request as a byte array, e.g. the path to check if a java directory that should be
        /// patched as a child of an application directory.
        /// </param>
        /// <returns>Response as a byte array to be written to pipe.</returns>
        public byte[] GetResponse(PipeMessageType messageType, byte[] messageBytes)
        {
            // Stays null for unhandled message types, an empty request or a handler exception,
            // each of which ends in the zero-length reply.
            ServiceResponseMessage responseMessage = null;
            try
            {
                switch (messageType)
                {
                    case PipeMessageType.RequestChildDirectories:
                        // Request bodies on this path are read as UTF-8, unlike profiler status
                        // messages, which use UTF-16.
                        var messageString = Encoding.UTF8.GetString(messageBytes);
                        // An empty path is never passed to the handler; the caller gets the empty
                        // reply instead.
                        if(!string.IsNullOrEmpty(messageString))
                        {
                            responseMessage = _appChildDirectoriesRequestHandler.GetResponse(messageString);
                        }

                        break;
                }
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed so one bad request cannot stop the pipe loop;
                // the caller still gets a reply.
                Logger.Warn(e, $"Error processing named pipe request with type:{messageType}");
            }

            return responseMessage != null ? responseMessage.GetBytes() : _responseWithNoBody;
        }

        /// <summary>
        /// Handles any named pipe messages that do not require a response be sent back, e.g.
        /// "here's information about the current app directory profiler state".
        /// </summary>
        /// <param name="messageType">The <see cref="PipeMessageType"/>.</param>
        /// <param name="messageBytes">The bytes from the message.</param>
        public void ProcessMessage(PipeMessageType messageType, byte[] messageBytes)
        {
            try
            {
                switch (messageType)
                {
                    case PipeMessageType.ProfilerApiStatus:
                        // Profiler status arrives as UTF-16 JSON (Encoding.Unicode), while tray
                        // updates arrive as UTF-8.
                        var profilerStatus =
                            JsonUtil.DeserializeFromBytes<ProfilerStatusMessage>(messageBytes, Encoding.Unicode);
                        _profilerStatusHandler.Process(profilerStatus);
                        break;

                    case PipeMessageType.TrayUpdate:
                        var update = JsonUtil.DeserializeFromBytes<TrayAppUpdate>(messageBytes, Encoding.UTF8);
                        _trayAppUpdateHandler.Process(new TrayAppUpdateMessage(update));
                        break;
                }
            }
            catch (Exception e)
            {
                // Errors are logged and dropped; no reply exists on this path to carry them.
                Logger.Warn(e, $"Error processing named pipe message with type:{messageType}");
            }
        }
    }
}
