/*
 * Base for replies written back over the pipe: GetBytes gathers whatever AddPayloadToMessageBytes
 * appends into one array.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Telrario.AgentServices.Pipes.Responses
{
    public abstract class ServiceResponseMessage
    {
        public abstract string GetPayload();

        public virtual void AddPayloadToMessageBytes(List<byte> messageBytes)
        {
            var payload = GetPayload();
            // The default prefix holds the string's character count, while the UTF-16 body takes
            // two bytes per character. For example, "ab" gives a prefix of 2 followed by four
            // bytes.
            messageBytes.AddRange(BitConverter.GetBytes(payload.Length));
            messageBytes.AddRange(Encoding.Unicode.GetBytes(payload));
        }

        public byte[] GetBytes()
        {
            var messageBytes = new List<byte>();
            AddPayloadToMessageBytes(messageBytes);
            return messageBytes.ToArray();
        }
    }
}
