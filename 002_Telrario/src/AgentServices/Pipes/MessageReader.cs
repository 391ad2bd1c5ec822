using System;
using System.IO;
using System.Threading.Tasks;


namespace Telrario.AgentServices.Pipes
{
    using Common.Logs;
    using Common.SensorsMessages;
    using NLog;

    public class MessageReader : IMessageReader
    {
        private static readonly ILogger Logger = NLogManager.CreateLogger(nameof(MessageReader));
        /// <summary>
        /// Header buffers are reused on every read, so one reader instance must not serve
        /// concurrent reads.
        /// </summary>
        private readonly byte[] _messageTypeHeader = new byte[4];
        private readonly byte[] _messageSizeHeader = new byte[4];

        public async Task<PipeMessageType> ReadType(Stream stream)
        {
            await ReadFully(stream, _messageTypeHeader, 4);
            var messageType = BitConverter.ToInt32(_messageTypeHeader, 0);

            // Values outside the enum map to Unknown instead of being cast through unchecked.
            if (!Enum.IsDefined(typeof(PipeMessageType), messageType))
            {
                Logger.Debug(() => $"Unrecognized pipe message type: {messageType}");
                return PipeMessageType.Unknown;
            }

            return (PipeMessageType) messageType;
        }

        public async Task<byte[]> ReadBody(Stream stream)
        {
            var messageSize = await ReadMessageSize(stream);
            // Sizes above 512 bytes, or not positive after adjustment, yield an empty body; the
            // body bytes of an oversized message are read and dropped, so the stream stays at the
            // message boundary.
            if (messageSize <= 0 || messageSize > 512)
            {
                Logger.Debug(() => $"Message with invalid size received. Size: {messageSize}");
                var droppedBytes = new byte[512];
                for (var remaining = messageSize; remaining > 0; remaining -= droppedBytes.Length)
                {
                    if (await ReadFully(stream, droppedBytes, Math.Min(remaining, droppedBytes.Length)) == 0)
                    {
                        break;
                    }
                }
                return Array.Empty<byte>();
            }

            return await ReadMessageBody(stream, messageSize);
        }

        private async Task<int> ReadMessageSize(Stream stream)
        {
            await ReadFully(stream, _messageSizeHeader, 4);
            var messageSize = BitConverter.ToInt32(_messageSizeHeader, 0);
            // A size above 8 has 8 subtracted, so a header value of 20 means a 12-byte body;
            // values of 8 or less are kept as they are.
            if (messageSize > 8)
                messageSize -= 8;

            return messageSize;
        }

        private async Task<byte[]> ReadMessageBody(Stream stream, int messageSize)
        {
            var bodyBytes = new byte[messageSize];
            await ReadFully(stream, bodyBytes, messageSize);
            return bodyBytes;
        }

        /// <summary>
        /// A read may return fewer bytes than asked for, e.g. when the client writes a message in
        /// pieces, so reads go on until all have come or the stream ends.
        /// </summary>
        private static async Task<int> ReadFully(Stream stream, byte[] buffer, int count)
        {
            var total = 0;
            int read;
            while (total < count && (read = await stream.ReadAsync(buffer, total, count - total)) > 0)
            {
                total += read;
            }
            return total;
        }
    }
}
